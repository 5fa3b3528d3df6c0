using HarmonyLib;
using UnityEngine;

namespace ComfortMagicBubbles.Integrations.Harmony
{
    /// <summary>
    /// Developer tool (hub Testing page): while on, the local player's controls report the attack
    /// button as held.
    /// </summary>
    /// <remarks>
    /// A prefix on Player.SetControls overrides its attackHold argument for the local player, so
    /// whatever reads the state SetControls stores sees the button held. Off, the argument passes
    /// through untouched.
    /// </remarks>
    internal static class TestAttackHold
    {
        private static bool _force;
        private static HarmonyLib.Harmony _patch;

        internal static void Set(bool on)
        {
            // The patch is installed on the first call, even Set(false), and never removed.
            // Turning the switch off only clears _force.
            if (_patch == null)
            {
                _patch = new HarmonyLib.Harmony(Bootstrap.Plugin.Guid + ".testhold");
                _patch.Patch(AccessTools.Method(typeof(Player), "SetControls"),
                    prefix: new HarmonyMethod(typeof(TestAttackHold), nameof(ForceHoldPrefix)));
            }

            _force = on;
        }

        /// <summary>
        /// The argument is a ref, so the prefix changes the value before the original SetControls
        /// body stores it.
        /// </summary>
        private static void ForceHoldPrefix(Player __instance, ref bool attackHold)
        {
            if (_force && __instance == Player.m_localPlayer)
            {
                attackHold = true;
            }
        }
    }
}
