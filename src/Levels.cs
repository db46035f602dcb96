/*
 * Keeps the names of solved levels in one PlayerPrefs string, so progress survives restarts.
 */
using UnityEngine;

public static class Levels
{
    // The solved level names, each followed by a bar: "|first|second|".
    private const string solvedKey = "Solved";

    public static bool IsSolved(string levelName)
    {
        // A bar on both sides means a name only matches whole, so "Level1" does not match inside
        // "|Level10|"; the default "|" holds no names.
        return PlayerPrefs.GetString(solvedKey, "|").Contains("|" + levelName + "|");
    }

    public static void MarkSolved(string levelName)
    {
        // A name already present is not added twice.
        if (!IsSolved(levelName))
        {
            PlayerPrefs.SetString(solvedKey, PlayerPrefs.GetString(solvedKey, "|") + levelName + "|");
            PlayerPrefs.Save();
        }
    }

    public static void ResetSolved()
    {
        PlayerPrefs.DeleteKey(solvedKey);
    }

    public static void HardResetSolved()
    {
        // Wipes every PlayerPrefs key, not only the solved list.
        PlayerPrefs.DeleteAll();
    }
}
