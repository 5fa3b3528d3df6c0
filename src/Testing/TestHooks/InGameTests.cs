/*
 * Checks the bubble feature against the running game. It verifies that the feature is running with
 * its hub tab, that a staff-shield bubble on the local player is styled for that player, and that
 * the opacity setting scales the sphere's material alpha. WithBubble gives the local player the
 * status effect, finds the styled bubble through BubbleProbe and passes it to the check. Check
 * turns any failed condition into an InvalidOperationException carrying the message, which aborts
 * that test. Every check needs a local player, since all of them go through Player.m_localPlayer.
 */
using System;
using ComfortMagicBubbles.Bootstrap;
using ComfortMagicBubbles.Features.Bubbles.Domain;
using ComfortMagicBubbles.Features.Bubbles.Infrastructure;
using ComfortMagicBubbles.Integrations.Valheim;
using ComfortMagicBubbles.Presentation.Hub.Registration;
using UnityEngine;

namespace ComfortMagicBubbles.Testing.TestHooks
{
    /// <summary>
    /// The game-side half of the suite (`ComfortMagicBubbles.selftest`): checks that need the running
    /// game. Each puts back what it changed.
    /// </summary>
    internal static class InGameTests
    {
        /// <summary>
        /// The status effect the bubble checks use. Its name is hashed with GetStableHashCode to
        /// address it in every SEMan call.
        /// </summary>
        private const string Effect = "Staff_shield";

        private static void FeatureRunsWithItsTab()
        {
            Check(BubblesFeature.Instance != null && BubblesFeature.Instance.Running, "the bubbles feature is not running");
            Check(KydlCore.Features.Hub.Contracts.KyHub.HasTab(Plugin.Guid, HubTabs.BubblesId), "no Bubbles tab");
        }

        private static void SpawnedBubbleIsStyledForItsWearer()
        {
            WithBubble(bubble =>
            {
                Check(bubble.Wearer == Player.m_localPlayer, "the bubble's wearer is not the local player");
                Check(bubble.Kind == BubbleKind.StaffShield, "the bubble's kind is " + bubble.Kind);
            });
        }

        private static void OpacityScalesTheSphere()
        {
            var opacity = BubblesFeature.Instance.Looks.OpacityEntry(BubbleKind.StaffShield);
            int before = opacity.Value;
            WithBubble(bubble =>
            {
                float full = Alpha(Effect);
                opacity.Value = 50;
                try
                {
                    // The expected alpha assumes alpha is proportional to the opacity percent. The
                    // alpha measured as full was taken at the saved percent before, so at 50 it
                    // should be full × 50 / before. For example, with before 100 and full 0.8 the
                    // check expects 0.4. Math.Max keeps a saved 0 from dividing by zero.
                    Check(Mathf.Abs(Alpha(Effect) - full * 0.5f * 100f / Math.Max(1, before)) < 0.01f,
                        "opacity 50 gave alpha " + Alpha(Effect) + " from " + full);
                }
                finally
                {
                    // This runs in finally, so a failed check still leaves the opacity setting as
                    // it was.
                    opacity.Value = before;
                }
            });
        }

        private static float Alpha(string effect)
        {
            MeshRenderer sphere = BubbleProbe.SphereOf(Player.m_localPlayer, effect, out string whyNot);
            // Check throws when no sphere is found, so the material read below only runs with a
            // real sphere.
            Check(sphere != null, whyNot);
            return sphere.sharedMaterial.GetColor("_Color").a;
        }

        /// <summary>Gives the local player the bubble for the check and takes it away again.</summary>
        private static void WithBubble(Action<StyledBubble> check)
        {
            Player player = Player.m_localPlayer;
            Check(player != null, "no local player");
            int hash = Effect.GetStableHashCode();
            SEMan effects = player.GetSEMan();
            // The effect is noted and removed first, so the check always sees a freshly added
            // bubble rather than one styled earlier.
            bool had = effects.HaveStatusEffect(hash);
            effects.RemoveStatusEffect(hash, true);
            try
            {
                Check(effects.AddStatusEffect(hash) != null, Effect + " was not added");
                MeshRenderer sphere = BubbleProbe.SphereOf(player, Effect, out string whyNot);
                Check(sphere != null, whyNot);
                // The StyledBubble is looked up on the sphere's parent, not on the sphere renderer
                // itself.
                StyledBubble bubble = sphere.transform.parent.GetComponent<StyledBubble>();
                Check(bubble != null, "the bubble was not styled");
                check(bubble);
            }
            finally
            {
                effects.RemoveStatusEffect(hash, true);
                // The effect is re-added only if the player had it before the check, which leaves
                // the player as found.
                if (had) effects.AddStatusEffect(hash);
            }
        }

        private static void Check(bool ok, string failure)
        {
            if (!ok) throw new InvalidOperationException(failure);
        }
    }
}
