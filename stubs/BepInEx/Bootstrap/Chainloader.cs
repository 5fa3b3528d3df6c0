// Stand-in for the BepInEx mod loader (BepInEx.Bootstrap): finds plug-ins in an assembly and puts them on the manager object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");
    private static readonly List<BaseUnityPlugin> Loaded = new List<BaseUnityPlugin>();
    private static GameObject _manager;

    /// <summary>The plug-ins loaded since the last Unload.</summary>
    public static IReadOnlyList<BaseUnityPlugin> Plugins => Loaded;

    /// <summary>Adds each concrete [BepInPlugin] BaseUnityPlugin of <paramref name="assembly"/> to "BepInEx_Manager" (Awake/OnEnable run).</summary>
    public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
    {
        if (_manager == null)
        {
            _manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(_manager);
        }
        List<BaseUnityPlugin> plugins = new List<BaseUnityPlugin>();
        foreach (Type type in assembly.GetTypes().Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)))
        {
            BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
            if (metadata == null)
            {
                continue;
            }
            Log.LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
            try
            {
                plugins.Add((BaseUnityPlugin)_manager.AddComponent(type));
            }
            catch (Exception e)
            {
                Log.LogError($"Error loading [{metadata.Name} {metadata.Version}] : {e}");
            }
        }
        Loaded.AddRange(plugins);
        Log.LogMessage("Chainloader startup complete");
        return plugins;
    }

    /// <summary>Destroys the manager object (its plug-ins get OnDestroy at the end of the next frame) and forgets them.</summary>
    public static void Unload()
    {
        if (_manager != null)
        {
            UnityEngine.Object.Destroy(_manager);
        }
        _manager = null;
        Loaded.Clear();
    }
}
