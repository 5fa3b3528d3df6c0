using BepInEx.Configuration;
using ComfortMagicBubbles.Features.Bubbles.Infrastructure;
using ComfortMagicBubbles.Presentation.Hub.Registration;
using KydlCore.Common;
using KydlCore.Core;

namespace ComfortMagicBubbles.Bootstrap
{
    /// <summary>
    /// Puts the mod's parts in place: the dependency registry, the hub page, the features and the
    /// Harmony patches of this assembly; Uninstall takes them out again.
    /// </summary>
    internal sealed class ModInstaller
    {
        /// <summary>The installer of the running plug-in; null before install and after unload.</summary>
        internal static ModInstaller Current { get; private set; }

        internal DependencyRegistry Deps { get; } = new DependencyRegistry();
        internal FeatureHost Features { get; } = new FeatureHost();

        private HarmonyLib.Harmony _harmony;

        internal void Install(ConfigFile config)
        {
            Current = this;
            int hooks = Deps.Commands.Register(typeof(ModInstaller).Assembly);
            bool page = HubTabs.RegisterModPage(config);
            Features.Add(new BubblesFeature(config));
            Features.StartEnabled();
            _harmony = new HarmonyLib.Harmony(Plugin.Guid);
            _harmony.PatchAll(typeof(ModInstaller).Assembly);
            ModLog.State("mod", "not installed", "installed",
                $"{hooks} test hook(s), hub page {page}, bubbles running {Features.IsRunning(BubblesFeature.FeatureId)}");
        }

        internal void Uninstall()
        {
            Features.StopAll();
            _harmony?.UnpatchAll(_harmony.Id);
            HubTabs.RemoveBubblesTab();
            HubTabs.UnregisterModPage();
            Deps.Commands.Dispose();
            if (Current == this) Current = null;
            ModLog.State("mod", "installed", "removed", "features stopped, patches and hub tabs removed");
        }
    }
}
