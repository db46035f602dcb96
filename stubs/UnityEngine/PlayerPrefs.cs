// Part of the stand-in for the Unity engine: preferences kept in a text file, one "key<TAB>value" a line.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine;

/// <summary>
/// Actually no
/// </summary>
public static class PlayerPrefs
{
    private static string file = "PlayerPrefs.txt";
    private static Dictionary<string, string> values;

    private static Dictionary<string, string> Values => values ??= File.Exists(file)
        ? File.ReadAllLines(file).Select(l => l.Split('\t', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1])
        : new Dictionary<string, string>();

    internal static void Open(string path)
    {
        file = path ?? file;
        values = null;
    }

    public static int GetInt(string key, int defaultValue = 0) =>
        Values.TryGetValue(key, out var value) && int.TryParse(value, out var number) ? number : defaultValue;

    public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var value) ? value : defaultValue;

    public static bool HasKey(string key) => Values.ContainsKey(key);

    public static void SetInt(string key, int value) => SetString(key, value.ToString());

    /// <summary>
    /// Every change here rewrites the file at once; Unity instead keeps changes in memory and
    /// writes them on Save or when the application quits.
    /// </summary>
    public static void SetString(string key, string value)
    {
        Values[key] = value;
        Save();
    }

    public static void DeleteKey(string key)
    {
        Values.Remove(key);
        Save();
    }

    public static void DeleteAll()
    {
        Values.Clear();
        Save();
    }

    public static void Save() => File.WriteAllLines(file, Values.Select(p => p.Key + "\t" + p.Value));
}
