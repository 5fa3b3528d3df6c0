using ComfortMagicBubbles.Bootstrap;
using ComfortMagicBubbles.Presentation.Hub.Registration;
using KydlCore.Common;
using UnityEngine;

namespace ComfortMagicBubbles.Testing.TestHooks;

/// <summary>
/// Test hooks the self-test runner calls back through TestHook: probes of facts no unit test can see,
/// because they live inside the game. Found by name at run time.
/// </summary>
internal static class ModTestHooks
{
    /// <summary>
    /// `... arena` - moves the local player to the test arena (KydlCore.Common.TestArena).
    /// </summary>
    [TestHook("ComfortMagicBubbles.arena")]
    private static string Arena() => TestArena.MovePlayer();

    /// <summary>
    /// `... selftest` - runs the game-side half of the suite (InGameTests).
    /// </summary>
    [TestHook("ComfortMagicBubbles.selftest")]
    private static string SelfTest() => TestLabSupport.RunInGameTests(typeof(InGameTests), true);

    /// <summary>`... featureRunning &lt;id&gt;`: the feature's running flag.</summary>
    [TestHook("ComfortMagicBubbles.featureRunning")]
    private static bool FeatureRunning(string id) => ModInstaller.Current != null && ModInstaller.Current.Features.IsRunning(id);

    /// <summary>`... bubblesTab` - whether the hub has the bubbles tab registered.</summary>
    [TestHook("ComfortMagicBubbles.bubblesTab")]
    private static bool BubblesTab() => KydlCore.Features.Hub.Contracts.KyHub.HasTab(Plugin.Guid, HubTabs.BubblesId);
}
