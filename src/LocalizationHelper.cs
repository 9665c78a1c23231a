using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texts the game shows, looked up by key in the table Resources/Localization (one "KEY=text"
/// line a key, "\n" for a line break). A key missing from the table shows as the key.
/// </summary>
public static class LocalizationHelper
{
    private const string tablePath = "Localization";

    private static Dictionary<string, string> table;

    public static string __(this string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }
        string text;
        return Table.TryGetValue(key, out text) ? text : key;
    }

    public static string Format(string key, params object[] args)
    {
        return string.Format(__(key), args);
    }

    private static Dictionary<string, string> Table
    {
        get
        {
            if (table == null)
            {
                table = new Dictionary<string, string>();
                TextAsset asset = Resources.Load<TextAsset>(tablePath);
                if (asset == null)
                {
                    Debug.LogError("Couldn't find the localization table " + tablePath);
                    return table;
                }
                foreach (string line in asset.text.Split('\n'))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        table[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).TrimEnd('\r').Replace("\\n", "\n");
                    }
                }
            }
            return table;
        }
    }
}
