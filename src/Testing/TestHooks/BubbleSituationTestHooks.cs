using ComfortMagicBubbles.Integrations.Harmony;
using HarmonyLib;
using KydlCore.Common;
using UnityEngine;

namespace ComfortMagicBubbles.Testing.TestHooks
{
    /// <summary>Drives the situations that turn the bubbles on and off - being indoors,
    /// the time of day, holding the hammer and holding an attack - by changing the real
    /// player and world rather than a state set by hand.</summary>
    internal static class BubbleSituationTestHooks
    {
        /// <summary>Height the player is lifted to when asked to be indoors.</summary>
        const float InteriorTestHeight = 5000f;

        /// <summary>
        /// Half a metre above the sampled ground height, so the player is put back just above the
        /// terrain rather than level with it.
        /// </summary>
        const float GroundClearance = 0.5f;


        /// <summary>Moves the local player up to InteriorTestHeight, or back down to just above
        /// the ground, and reports whether the game now considers them indoors
        /// (Character.InInterior). The Rigidbody is moved in step with the transform and its
        /// velocity cleared.</summary>
        [TestHook("ComfortMagicBubbles.bubble.indoors")]
        static string Indoors(bool inside)
        {
            Player player = Player.m_localPlayer;
            if (player == null) return BubbleTestHooks.Reason("no local player");

            Vector3 pos = player.transform.position;
            float ground = ZoneSystem.instance.GetGroundHeight(pos);
            // Inside ignores the ground and uses the fixed height. Outside, a ground height of
            // 31.2 gives y = 31.7.
            pos.y = inside ? InteriorTestHeight : ground + GroundClearance;

            // The Rigidbody is set along with the transform and its velocity is cleared. Otherwise
            // the body could keep its old position or fall speed into the next physics step.
            Rigidbody body = player.GetComponent<Rigidbody>();
            player.transform.position = pos;
            if (body != null)
            {
                body.position = pos;
                body.linearVelocity = Vector3.zero;
            }

            ModLog.Info($"BubbleTestHooks: local player moved to {pos:F1} " +
                $"(ground {ground:0.0} m) - the game says indoors {player.InInterior()}");
            // This reports the game's own answer, not the height that was asked for. If the lifted
            // height is not treated as indoors, the result reads "outdoors".
            return player.InInterior() ? "indoors" : "outdoors";
        }

        /// <summary>The game's real day/night flag (EnvMan.IsNight), not the colour of the
        /// sky. Day when there is no EnvMan.</summary>
        [TestHook("ComfortMagicBubbles.bubble.timeOfDay")]
        static string TimeOfDay()
        {
            // EnvMan.IsNight is only asked when an EnvMan exists. Without one the answer is "day".
            return EnvMan.instance != null && EnvMan.IsNight() ? "night" : "day";
        }


        /// <summary>Puts EnvMan's clock into debug mode and pins it to midnight or noon, so
        /// night can be reached without waiting for it.</summary>
        [TestHook("ComfortMagicBubbles.bubble.night")]
        static string Night(bool night)
        {
            EnvMan env = EnvMan.instance;
            if (env == null) return BubbleTestHooks.Reason("no EnvMan");

            // Debug mode stops the normal clock. It stays pinned until something clears
            // m_debugTimeOfDay.
            env.m_debugTimeOfDay = true;
            // The time is a fraction of the day: 0 is midnight and 0.5 is noon.
            env.m_debugTime = night ? 0f : 0.5f;

            // The answer only echoes the request. Read TimeOfDay to see what the game actually
            // reports.
            return !night ? "day requested" : "night requested";
        }


        /// <summary>Equips the hammer from the local player's inventory, or unequips
        /// everything when the hammer is put away.</summary>
        [TestHook("ComfortMagicBubbles.bubble.building")]
        static string Building(bool hammerOut)
        {
            Player player = Player.m_localPlayer;
            if (player == null) return BubbleTestHooks.Reason("no local player");

            if (hammerOut)
            {
                ItemDrop.ItemData hammer = player.GetInventory().GetAllItems()
                    .Find(i => i.m_shared.m_name == "$item_hammer");
                if (hammer == null)
                    return BubbleTestHooks.Reason("no hammer in the inventory (give it first)");
                player.EquipItem(hammer, true);
            }
            else
            {
                // This puts away every equipped item, not only the hammer.
                player.UnequipAllItems();
            }

            return hammerOut ? "hammer out" : "hammer away";
        }


        /// <summary>Where the local player stands with the attack - what is equipped, whether
        /// a bow is being drawn, the draw time, the current attack, the attack hold and
        /// blocking. Traverse reads the fields that are not public.</summary>
        [TestHook("ComfortMagicBubbles.bubble.attackState")]
        static string AttackState()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return BubbleTestHooks.Reason("no local player");

            // The fields are named as strings, so a renamed field is not caught when the code is
            // compiled.
            Traverse p = Traverse.Create(player);
            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            return $"weapon {(weapon != null ? weapon.m_dropPrefab?.name : "none")}, " +
                   $"drawingBow {player.IsDrawingBow()}, " +
                   $"drawTime {p.Field("m_attackDrawTime").GetValue()}, " +
                   $"currentAttack {p.Field("m_currentAttack").GetValue() != null}, " +
                   $"inAttack {player.InAttack()}, " +
                   $"attackHold {p.Field("m_attackHold").GetValue()}, " +
                   $"blocking {player.IsBlocking()}";
        }

        /// <summary>Holds the attack input down without the mouse button, so a bow can be
        /// drawn and charged while the cursor stays free. Off again by setting it back.</summary>
        [TestHook("ComfortMagicBubbles.bubble.holdAttack")]
        static string HoldAttack(bool on)
        {
            // The hold stays on until this is called again with false.
            TestAttackHold.Set(on);
            return on ? "hold on" : "hold off";
        }
    }
}
