// Part of the stand-in for the Unity engine: assets registered by the host, else blank ones for the files under Resources/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine;

public static class Resources
{
    internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

    public static T Load<T>(string path) where T : Object
    {
        if (assets.TryGetValue(path, out var asset))
        {
            return asset as T;
        }
        var folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
        var file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
        if (file == null)
        {
            return null;
        }
        var blank = Activator.CreateInstance<T>();
        blank.name = Path.GetFileNameWithoutExtension(file);
        return blank;
    }

    public static void UnloadUnusedAssets()
    {
    }
}
