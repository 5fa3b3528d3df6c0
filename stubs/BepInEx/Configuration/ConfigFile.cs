// Stand-in for the BepInEx mod loader (BepInEx.Configuration): a .cfg file of bound settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration;

/// <summary>
/// Settings kept in one file: `[Section]`, `## ` description and `# ` info comments, `Key = value`.
/// Keys in the file that nobody bound stay in <see cref="OrphanedEntries"/> and are written back.
/// </summary>
public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
{
    internal static readonly ManualLogSource Log = new ManualLogSource("BepInEx");
    private readonly OrderedDictionary<ConfigDefinition, ConfigEntryBase> _entries = new OrderedDictionary<ConfigDefinition, ConfigEntryBase>();
    private bool _reloading;

    public ConfigFile(string path, bool saveOnInit)
    {
        ConfigFilePath = Path.GetFullPath(path);
        Reload();
        // Here the constructor always rereads and then saves when asked. BepInEx reloads only if
        // the file exists and saves on init only when it does not.
        if (saveOnInit)
        {
            Save();
        }
    }

    public string ConfigFilePath { get; }
    /// <summary>Save after every changed value and every new bind (default true).</summary>
    public bool SaveOnConfigSet { get; set; } = true;
    /// <summary>Values read from the file whose section and key nobody has bound.</summary>
    public Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();
    public event EventHandler<SettingChangedEventArgs> SettingChanged;

    public ICollection<ConfigDefinition> Keys => _entries.Keys;
    public int Count => _entries.Count;
    public ConfigEntryBase this[ConfigDefinition key] => _entries[key];
    public bool ContainsKey(ConfigDefinition key) => _entries.ContainsKey(key);
    public bool Remove(ConfigDefinition key) => _entries.Remove(key);
    public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => _entries.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    /// <summary>The entry of section+key (the same object on every call); a value saved in the file wins over the default.</summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        if (!TomlTypeConverter.CanConvert(typeof(T)))
        {
            throw new ArgumentException("Type " + typeof(T).FullName + " is not supported by the config system");
        }
        ConfigDefinition definition = new ConfigDefinition(section, key);
        if (_entries.TryGetValue(definition, out ConfigEntryBase existing))
        {
            return (ConfigEntry<T>)existing;
        }
        ConfigEntry<T> entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription ?? new ConfigDescription(""));
        _entries.Add(definition, entry);
        if (OrphanedEntries.Remove(definition, out string saved))
        {
            entry.Load(saved, false);
        }
        if (SaveOnConfigSet)
        {
            Save();
        }
        return entry;
    }

    /// <summary>Rereads the file: bound entries take its values (raising events when changed), the rest become orphans.</summary>
    public void Reload()
    {
        // Only SettingChanged exists here, unlike BepInEx, which also raises a ConfigReloaded
        // event after every reload.
        Dictionary<ConfigDefinition, string> read = new Dictionary<ConfigDefinition, string>();
        if (File.Exists(ConfigFilePath))
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                int split = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith('#') && split > 0)
                {
                    read[new ConfigDefinition(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
                }
            }
        }
        OrphanedEntries.Clear();
        _reloading = true;
        try
        {
            foreach (KeyValuePair<ConfigDefinition, string> pair in read)
            {
                if (_entries.TryGetValue(pair.Key, out ConfigEntryBase entry))
                {
                    entry.Load(pair.Value, true);
                }
                else
                {
                    OrphanedEntries[pair.Key] = pair.Value;
                }
            }
        }
        finally
        {
            _reloading = false;
        }
    }

    /// <summary>Writes every entry and orphan, sections sorted by name, entries in bind order.</summary>
    public void Save()
    {
        // No header is written here. BepInEx, given the owning plug-in's metadata, opens the file
        // with lines naming the plug-in, its version and its GUID.
        StringBuilder text = new StringBuilder();
        IEnumerable<string> sections = _entries.Keys.Select(d => d.Section).Concat(OrphanedEntries.Keys.Select(d => d.Section))
            .Distinct().OrderBy(s => s, StringComparer.Ordinal);
        foreach (string section in sections)
        {
            text.Append('[').Append(section).AppendLine("]").AppendLine();
            foreach (ConfigEntryBase entry in _entries.Values.Where(e => e.Definition.Section == section))
            {
                WriteEntry(text, entry);
            }
            foreach (KeyValuePair<ConfigDefinition, string> orphan in OrphanedEntries.Where(o => o.Key.Section == section))
            {
                text.Append(orphan.Key.Key).Append(" = ").AppendLine(orphan.Value).AppendLine();
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        File.WriteAllText(ConfigFilePath, text.ToString(), new UTF8Encoding(false));
    }

    private static void WriteEntry(StringBuilder text, ConfigEntryBase entry)
    {
        if (entry.Description.Description.Length > 0)
        {
            foreach (string line in entry.Description.Description.Split('\n'))
            {
                text.Append("## ").AppendLine(line.TrimEnd('\r'));
            }
        }
        text.Append("# Setting type: ").AppendLine(entry.SettingType.Name);
        text.Append("# Default value: ").AppendLine(TomlTypeConverter.ConvertToString(entry.DefaultValue, entry.SettingType));
        if (entry.Description.AcceptableValues != null)
        {
            text.AppendLine(entry.Description.AcceptableValues.Comment());
        }
        else if (entry.SettingType.IsEnum)
        {
            text.Append("# Acceptable values: ").AppendLine(string.Join(", ", Enum.GetNames(entry.SettingType)));
        }
        text.Append(entry.Definition.Key).Append(" = ").AppendLine(entry.GetSerializedValue()).AppendLine();
    }

    internal void OnSettingChanged(ConfigEntryBase entry)
    {
        SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        if (SaveOnConfigSet && !_reloading)
        {
            Save();
        }
    }
}
