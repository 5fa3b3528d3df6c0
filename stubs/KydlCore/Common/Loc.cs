// Stand-in for the maker's core library (KydlCore): translated texts by key.
using System;
using System.Collections.Generic;

namespace KydlCore.Common;

/// <summary>Texts by key, loaded from `key = value` lines.</summary>
public static class Loc
{
    static readonly Dictionary<string, string> Texts = new Dictionary<string, string>(StringComparer.Ordinal);

    /// <summary>The text loaded for the key, else the key itself.</summary>
    public static string T(string key) => key != null && Texts.TryGetValue(key, out string text) ? text : key;

    /// <summary>Reads `key = value` lines (# comments and blank lines ignored); returns how many were read.</summary>
    public static int Load(string text)
    {
        int count = 0;
        foreach (string raw in (text ?? "").Split('\n'))
        {
            string line = raw.Trim();
            int eq = line.IndexOf('=');
            if (line.Length == 0 || line[0] == '#' || eq <= 0) continue;
            Texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            count++;
        }
        return count;
    }
}
