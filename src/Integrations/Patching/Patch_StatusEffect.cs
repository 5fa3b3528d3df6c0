using HarmonyLib;
using UnityEngine;

namespace ComfortMagicBubbles.Integrations.Patching
{
    /// <summary>
    /// Restyle each Staff shield / Frost orbs / Goblin shield bubble the game spawns.
    /// </summary>
    [HarmonyPatch(typeof(StatusEffect), "TriggerStartEffects")]
    internal static class Patch_StatusEffect_TriggerStartEffects
    {
        /// <summary>
        /// This runs after the game's start effects have spawned, so the bubble object already
        /// exists for styling.
        /// </summary>
        private static void Postfix(StatusEffect __instance)
        {
            Integrations.Valheim.BubbleStyler.StyleSpawned(__instance);
        }
    }

    /// <summary>
    /// Watch each object the network scene creates, so a bubble replicated from another client is
    /// restyled too.
    /// </summary>
    [HarmonyPatch(typeof(ZNetScene), "CreateObject")]
    internal static class Patch_ZNetScene_CreateObject
    {
        /// <summary>
        /// Every object the network scene creates is passed on. WatchReplicated decides which of
        /// them are bubbles.
        /// </summary>
        private static void Postfix(GameObject __result)
        {
            Integrations.Valheim.BubbleStyler.WatchReplicated(__result);
        }
    }
}
