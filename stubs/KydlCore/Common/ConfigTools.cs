// Stand-in for the maker's core library (KydlCore): config file clean-up helpers.
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;

namespace KydlCore.Common;

/// <summary>Capture of the raw file before binding, decimal-comma fix, removal of keys no longer bound.</summary>
public static class ConfigTools
{
    /// <summary>The raw `Section|Key|value` lines of the config file (empty when there is no file).</summary>
    public static string[] Capture(ConfigFile config)
    {
        List<string> lines = new List<string>();
        if (config == null || !File.Exists(config.ConfigFilePath)) return lines.ToArray();
        string section = "";
        foreach (string raw in File.ReadAllLines(config.ConfigFilePath))
        {
            string line = raw.Trim();
            int eq = line.IndexOf('=');
            if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
            else if (line.Length > 0 && line[0] != '#' && eq > 0)
                lines.Add(section + "|" + line.Substring(0, eq).Trim() + "|" + line.Substring(eq + 1).Trim());
        }
        return lines.ToArray();
    }

    /// <summary>Bound float/double entries whose captured text used a decimal comma get the value read with a point.</summary>
    public static int ApplyCommaFix(ConfigFile config, string[] before)
    {
        Dictionary<string, ConfigEntryBase> bound = new Dictionary<string, ConfigEntryBase>();
        foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> kv in config)
            bound[kv.Key.Section + "|" + kv.Key.Key] = kv.Value;
        int fixedCount = 0;
        foreach (string line in before ?? new string[0])
        {
            int cut = line.LastIndexOf('|');
            string value = line.Substring(cut + 1);
            if (cut < 0 || !value.Contains(",") || !bound.TryGetValue(line.Substring(0, cut), out ConfigEntryBase entry)) continue;
            if (entry.SettingType != typeof(float) && entry.SettingType != typeof(double)) continue;
            entry.SetSerializedValue(value.Replace(',', '.'));
            ModLog.Verbose("ConfigTools: [" + entry.Definition.Section + "] " + entry.Definition.Key + " '" + value
                + "' read with a decimal point: " + entry.GetSerializedValue());
            fixedCount++;
        }
        return fixedCount;
    }

    /// <summary>Removes unbound keys of sections that have a bound entry, then saves when something was removed.</summary>
    public static int DropRemoved(ConfigFile config)
    {
        HashSet<string> sections = new HashSet<string>();
        foreach (ConfigDefinition d in config.Keys) sections.Add(d.Section);
        List<ConfigDefinition> gone = new List<ConfigDefinition>();
        foreach (ConfigDefinition d in config.OrphanedEntries.Keys)
            if (sections.Contains(d.Section)) gone.Add(d);
        foreach (ConfigDefinition d in gone)
        {
            config.OrphanedEntries.Remove(d);
            ModLog.Verbose("ConfigTools: dropped removed key [" + d.Section + "] " + d.Key);
        }
        if (gone.Count > 0) config.Save();
        return gone.Count;
    }
}
