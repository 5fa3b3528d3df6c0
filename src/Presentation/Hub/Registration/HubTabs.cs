using System;
using BepInEx.Configuration;
using ComfortMagicBubbles.Bootstrap;
using ComfortMagicBubbles.Ui;
using KydlCore.Common;
using KydlCore.Features.Hub.Contracts;
using UnityEngine.UIElements;

namespace ComfortMagicBubbles.Presentation.Hub.Registration;

/// <summary>
/// Registers the mod's page and tabs in the hub: the settings tab built by KyHub.ConfigEntries and the
/// bubbles tab built by BubblesTabView. Both build their content behind a click.
/// </summary>
internal static class HubTabs
{
    internal const string SettingsId = "settings";
    internal const string BubblesId = "bubbles";
    /// <summary>
    /// Sort keys for the two tabs. Bubbles gets the lower one, and the gap leaves room between
    /// them.
    /// </summary>
    private const int BubblesOrder = 0;
    private const int SettingsOrder = 100;

    /// <summary>
    /// Titles the mod's hub page and registers its settings tab, built from the config file.
    /// True when the tab was registered.
    /// </summary>
    internal static bool RegisterModPage(ConfigFile config)
    {
        KyHub.SetModTitle(Plugin.Guid, "ComfortMagicBubbles");
        // The builder lambda runs on click, so the config file is read when the tab is opened, not
        // now.
        KyTab settings = KyHub.AddTab(Plugin.Guid, SettingsId, Loc.T("comfortmagicbubbles_tab_settings"),
            () => KyHub.ConfigEntries(config), SettingsOrder);
        ModLog.Verbose("HubTabs: title + settings tab " + (settings != null ? "registered" : "FAILED"));
        return settings != null;
    }

    /// <summary>
    /// Registers the Bubbles tab: the page function is invoked and its view built by BubblesTabView
    /// when the tab is opened. True when the tab was registered.
    /// </summary>
    internal static bool AddBubblesTab(Func<BubblesPage> page)
    {
        // page() is called inside the lambda, so each opening builds the model from the config as
        // it is then.
        KyTab tab = KyHub.AddTab(Plugin.Guid, BubblesId, "Bubbles", () => BubblesTabView.Build(k => Loc.T(k), page()), BubblesOrder);
        ModLog.Verbose("HubTabs: bubbles tab " + (tab != null ? "registered" : "FAILED"));
        return tab != null;
    }

    /// <summary>
    /// Unregisters the bubbles tab, if registered.
    /// </summary>
    internal static bool RemoveBubblesTab() => RemoveTab(BubblesId);

    /// <summary>
    /// Unregisters the mod's settings tab, if registered.
    /// </summary>
    internal static bool UnregisterModPage() => RemoveTab(SettingsId);

    private static bool RemoveTab(string id)
    {
        bool was = KyHub.RemoveTab(Plugin.Guid, id);
        // Success is judged by HasTab afterwards, not by RemoveTab's result. Removing a tab that
        // was never registered therefore returns true.
        bool gone = !KyHub.HasTab(Plugin.Guid, id);
        ModLog.Verbose("HubTabs: tab '" + id + "' " + (was ? "removed" : "was not registered") + (gone ? "" : " - STILL THERE"));
        return gone;
    }
}
