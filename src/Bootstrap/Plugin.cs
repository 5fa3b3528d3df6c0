using System.IO;
using System.Reflection;
using BepInEx;
using ComfortMagicBubbles.Configuration;
using KydlCore.Common;
using UnityEngine;

namespace ComfortMagicBubbles.Bootstrap
{
    /// <summary>
    /// The plug-in the mod loader finds: loads the embedded AssetBundle, binds the mod-wide settings,
    /// sets up the log and hands over to the installer. Every frame it keeps the features in step
    /// with their switches; unloading undoes everything.
    /// </summary>
    [BepInPlugin(Guid, "ComfortMagicBubbles", "1.0.0")]
    internal sealed class Plugin : BaseUnityPlugin
    {
        internal const string Guid = "com.velvemex.ComfortMagicBubbles";

        /// <summary>The AssetBundle embedded in the plug-in's DLL; null when it could not be read.</summary>
        internal static AssetBundle Bundle { get; private set; }

        private ModInstaller _installer;

        private void Awake()
        {
            _installer = new ModInstaller();
            ModLog.Init(Logger, () => ModSettings.DebugLog != null && ModSettings.DebugLog.Value, _installer.Deps.Clock);
            ModSettings.Bind(Config);
            using (Stream bundle = Resource("comfortmagicbubbles.bundle"))
            {
                Bundle = bundle != null ? AssetBundle.LoadFromStream(bundle) : null;
            }
            using (Stream text = Resource("English.txt"))
            {
                if (text != null) Loc.Load(new StreamReader(text).ReadToEnd());
            }
            _installer.Install(Config);
            ModLog.Info("ComfortMagicBubbles loaded (bundle " + (Bundle != null ? "read" : "missing") + ")");
        }

        private void Update()
        {
            _installer?.Features.Sync();
        }

        private void OnDestroy()
        {
            _installer?.Uninstall();
            _installer = null;
            if (Bundle != null) Bundle.Unload(false);
            Bundle = null;
        }

        private static Stream Resource(string name) =>
            Assembly.GetExecutingAssembly().GetManifestResourceStream("ComfortMagicBubbles." + name);
    }
}
