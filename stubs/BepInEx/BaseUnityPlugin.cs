// Stand-in for the BepInEx mod loader (BepInEx): plug-in attribute, metadata and base class.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = Version;
    }

    public string GUID { get; }
    public string Name { get; }
    /// <summary>
    /// Here the version stays the given text, unlike BepInEx, where Version is a System.Version
    /// parsed from it.
    /// </summary>
    public string Version { get; }
}

public class PluginInfo
{
    internal PluginInfo(BepInPlugin metadata)
    {
        Metadata = metadata;
    }

    public BepInPlugin Metadata { get; }
}

/// <summary>A plug-in: its own config file (&lt;config folder&gt;/&lt;GUID&gt;.cfg) and log, from its [BepInPlugin].</summary>
public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>()
            ?? throw new InvalidOperationException("Plugin " + GetType().FullName + " has no BepInPlugin attribute");
        Info = new PluginInfo(metadata);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false);
        Logger = new ManualLogSource(metadata.Name);
    }

    public PluginInfo Info { get; }
    public ConfigFile Config { get; }
    protected ManualLogSource Logger { get; }
}
