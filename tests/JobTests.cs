/*
 * Runs the plug-in end to end through the example host. Each test gets a fresh game and config
 * folder from HostedGame, drives it with console lines through Run and config edits through Set,
 * then reads back the config file, hub tabs, Harmony patch owners and the bubble's sphere
 * material, light and smoke. The expected numbers come from the vfx_StaffShield template GameHost
 * builds: colour alpha 0.45 and light intensity 1.2. A per-target section is not written for every
 * bubble, as the missing "Staff of Shield - Other creatures" section shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using ComfortMagicBubbles.Bootstrap;
using ComfortMagicBubbles.Features.Bubbles.Infrastructure;
using HarmonyLib;
using KydlCore.Features.Hub.Contracts;
using UnityEngine;
using Xunit;

namespace ComfortMagicBubbles.Tests
{
    /// <summary>
    /// One test per job of the plan: the plug-in loaded by the loader stand-in into the game
    /// stand-in through the example host, driven as its users drive it, checked on the stand-ins.
    /// </summary>
    public class JobTests : HostedGame
    {
        [Fact]
        public void StartBindsTheConfigRegistersTheHubPageStartsTheFeatureAndPatchesTheGame()
        {
            string cfg = Cfg();
            foreach (string section in new[] { "[General]", "[DebugLog]", "[Auto-fade]", "[Staff of Shield - Look]",
                         "[Staff of Frost Orbs - Yourself]", "[Goblin Shaman shield - Other creatures]" })
                Assert.Contains(section, cfg);
            Assert.DoesNotContain("[Staff of Shield - Other creatures]", cfg);
            Assert.True(KyHub.HasTab(Plugin.Guid, "settings"));
            Assert.True(KyHub.HasTab(Plugin.Guid, "bubbles"));
            Assert.True(ModInstaller.Current.Features.IsRunning(BubblesFeature.FeatureId));
            // TriggerStartEffects is the patched method; both this check and the unload check read
            // its Harmony owners.
            Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(AccessTools.Method(typeof(StatusEffect), "TriggerStartEffects")).Owners);
        }

        [Fact]
        public void UnloadStopsTheFeatureRemovesThePatchesAndTabsAndKeepsTheConfig()
        {
            Unload();
            Assert.Null(ModInstaller.Current);
            Assert.False(KyHub.HasTab(Plugin.Guid, "settings"));
            Assert.False(KyHub.HasTab(Plugin.Guid, "bubbles"));
            Assert.Empty(Harmony.GetPatchInfo(AccessTools.Method(typeof(StatusEffect), "TriggerStartEffects")).Owners);
            // Unloading leaves the config file on disk.
            Assert.Contains("[General]", Cfg());
        }

        [Fact]
        public void AGameBubbleIsRestyledForItsWearerAndItsLightAndSmokeFollow()
        {
            // Green and blue are set to 0 with game colour off, so the expected colour is red.
            Set(Shield + " - Yourself", "Default color", false);
            Set(Shield + " - Yourself", "Green", 0);
            Set(Shield + " - Yourself", "Blue", 0);
            Set(Shield + " - Look", "Opacity", 40);
            Set(Shield + " - Look", "Distortion-free", true);
            Assert.Equal("added", Run("ComfortMagicBubbles.bubble.give me Staff_shield"));

            Material sphere = Sphere(Wearer("me"));
            Assert.Equal(Color.red, Rgb(sphere.GetColor("_Color")));
            // The template's 0.45 alpha times the 40 % opacity. Distortion-free turns the
            // refraction to 0.
            Assert.Equal(0.45f * 0.4f, sphere.GetColor("_Color").a, 3);
            Assert.Equal(0f, sphere.GetFloat("_RefractionIntensity"));
            Assert.Equal(Color.red, Rgb(LightOf(Wearer("me")).color));
            ParticleSystem smoke = Wearer("me").GetComponentsInChildren<ParticleSystem>(true).First();
            // The light and the smoke's start colour take the same red as the sphere.
            Assert.Equal(Color.red, Rgb(smoke.main.startColor.colorMax));
        }

        [Fact]
        public void AnotherPlayersFirstBubbleAddsTheirColourRowsWhichARestartRestores()
        {
            Run("join Bob");
            // Bob's first bubble adds his own section. The settings below are written into it
            // before the restart.
            Run("ComfortMagicBubbles.bubble.give Bob Staff_shield");
            Assert.Contains("[Staff of Shield - Player: Bob]", Cfg());
            Set(Shield + " - Player: Bob", "Default color", false);
            Set(Shield + " - Player: Bob", "Red", 0);

            Restart();
            // After a restart, the row is read back from the config file before Bob rejoins. White
            // with red 0 gives #00FFFF.
            Assert.Equal("false/#00FFFF", Run($"ComfortMagicBubbles.bubble.hubRow \"{Shield}\" \"Player: Bob\""));
            Run("join Bob");
            Run("ComfortMagicBubbles.bubble.give Bob Staff_shield");
            Assert.Equal(new Color(0f, 1f, 1f), Rgb(Sphere(Wearer("Bob")).GetColor("_Color")));
        }

        [Fact]
        public void ALookOrColourChangeRestylesTheBubblesOnScreen()
        {
            Run("ComfortMagicBubbles.bubble.give me Staff_shield");
            // This material is kept and read again after each Set, so a restyle must change the
            // same material on screen.
            Material sphere = Sphere(Wearer("me"));
            Assert.Equal(0.45f, sphere.GetColor("_Color").a, 3);

            Set(Shield + " - Look", "Opacity", 50);
            // 0.45 at 50 % opacity gives 0.225.
            Assert.Equal(0.225f, sphere.GetColor("_Color").a, 3);
            Set(Shield + " - Yourself", "Default color", false);
            // With game colour off and no channel edited, the stored colour is white.
            Assert.Equal(Color.white, Rgb(sphere.GetColor("_Color")));
        }

        [Fact]
        public void APatternDrawsThePluginShaderInvisibleHidesAndLowReflectionIsClearGlass()
        {
            Run("ComfortMagicBubbles.bubble.give me Staff_shield");
            // The renderer is kept, but sharedMaterial is read anew each time, because a pattern
            // swaps in another material.
            MeshRenderer renderer = Wearer("me").GetComponentsInChildren<MeshRenderer>(true).First(r => r.name == "Sphere");

            Set(Shield + " - Look", "Pattern", BubblePatternOf("Hex"));
            Assert.Equal("ComfortMagicBubbles/Pattern", renderer.sharedMaterial.shader.name);
            Assert.Equal(3f, renderer.sharedMaterial.GetFloat("_Pattern"));

            Set(Shield + " - Look", "Pattern", BubblePatternOf("Invisible"));
            // The invisible pattern disables the renderer rather than setting alpha to zero.
            Assert.False(renderer.enabled);

            Set(Shield + " - Look", "Pattern", BubblePatternOf("GameDefault"));
            Assert.True(renderer.enabled);
            Assert.Equal("Custom/Bubble", renderer.sharedMaterial.shader.name);
            Set(Shield + " - Look", "Reflection", 50);
            // Reflection 50 is low enough to need clear glass, which also uses the plug-in's
            // shader even with the game pattern.
            Assert.Equal("ComfortMagicBubbles/Pattern", renderer.sharedMaterial.shader.name);
        }

        private static object BubblePatternOf(string name) =>
            Enum.Parse(typeof(Features.Bubbles.Domain.BubblePattern), name);

        [Fact]
        public void ABubbleFromAnotherPeerIsStyledOnceItsWearerIsNearOrLeftAfterThreeSeconds()
        {
            Set(Shield + " - Yourself", "Default color", false);
            Set(Shield + " - Yourself", "Blue", 0);
            Player me = Player.m_localPlayer;
            // Objects that arrive from another peer have no wearer in the hierarchy. The near one,
            // 3 m from the player, is styled within 0.1 s: blue 0 gives yellow.
            GameObject near = GameHost.Net("vfx_StaffShield", me.GetCenterPoint() + new Vector3(3f, 0f, 0f));
            GameObject far = GameHost.Net("vfx_StaffShield", me.GetCenterPoint() + new Vector3(30f, 0f, 0f));
            Run("wait 0.1");
            Assert.Equal(new Color(1f, 1f, 0f), Rgb(Sphere(near.transform).GetColor("_Color")));

            // The far bubble keeps its game colour. After more than three seconds, moving the
            // player next to it must not style it any more.
            Color game = Sphere(far.transform).GetColor("_Color");
            Run("wait 3.2");
            Run($"move me {me.transform.position.x + 30f} {me.transform.position.y} {me.transform.position.z}");
            Run("wait 0.1");
            Assert.Equal(game, Sphere(far.transform).GetColor("_Color"));
        }

        [Fact]
        public void AutoFadeDimsByTheRuleOverTheBlendAndNightDimsOnlyTheLight()
        {
            Run("ComfortMagicBubbles.bubble.give me Staff_shield");
            Material sphere = Sphere(Wearer("me"));
            Light light = LightOf(Wearer("me"));
            Run("ComfortMagicBubbles.bubble.indoors true");
            // A quarter second is partway through the blend, so alpha must lie strictly between
            // the full 0.45 and the faded value.
            Run("wait 0.25");
            Assert.InRange(sphere.GetColor("_Color").a, 0.15f, 0.44f);
            Run("wait 1");
            // The interior fade leaves 30 % of the 0.45 alpha here.
            Assert.Equal(0.45f * 0.3f, sphere.GetColor("_Color").a, 3);

            Run("ComfortMagicBubbles.bubble.indoors false");
            Run("ComfortMagicBubbles.bubble.night true");
            Run("wait 1");
            Assert.Equal(0.45f, sphere.GetColor("_Color").a, 3);
            // Night restores the full alpha but dims the light to 30 % of the template's 1.2.
            Assert.Equal(1.2f * 0.3f, light.intensity, 3);
        }

        [Fact]
        public void EnableAllOffStopsTheFeatureAndOnStartsItAgain()
        {
            Set(Shield + " - Look", "Opacity", 50);
            Run("ComfortMagicBubbles.bubble.give me Staff_shield");
            Material sphere = Sphere(Wearer("me"));

            // Each wait gives the host time to stop or start the feature after the config change.
            Set("General", "EnableAll", false);
            Run("wait 0.1");
            Assert.False(ModInstaller.Current.Features.IsRunning(BubblesFeature.FeatureId));
            Assert.False(KyHub.HasTab(Plugin.Guid, "bubbles"));
            // While the feature is stopped, the bubble shows the game's alpha again. Switching it
            // back on reapplies the 50 % opacity.
            Assert.Equal(0.45f, sphere.GetColor("_Color").a, 3);

            Set("General", "EnableAll", true);
            Run("wait 0.1");
            Assert.True(KyHub.HasTab(Plugin.Guid, "bubbles"));
            Assert.Equal(0.225f, sphere.GetColor("_Color").a, 3);
        }

        [Fact]
        public void TheHubBubblesTabEditsReachTheConfigAndTheBubbles()
        {
            Run("ComfortMagicBubbles.bubble.give me Staff_shield");
            // The bubbles tab lists a look section only for a bubble on screen, so one is given
            // first.
            Assert.Contains("Look - Staff of Shield", Run("hub bubbles"));
            Run("set Opacity 40");
            Run("click CmbPick_Yourself");
            Run("set CmbHex_Yourself 00ff80");
            // Pick, hex and apply set the player's colour: 00ff80 becomes (0, 1, 128/255) on the
            // sphere.
            Run("click CmbApply_Yourself");

            string cfg = Cfg();
            Assert.Contains("Opacity = 40", cfg);
            Material sphere = Sphere(Wearer("me"));
            Assert.Equal(0.45f * 0.4f, sphere.GetColor("_Color").a, 3);
            Assert.Equal(new Color(0f, 1f, 128f / 255f), Rgb(sphere.GetColor("_Color")));
        }

        [Fact]
        public void TheHubSettingsTabShowsAndEditsEveryEntry()
        {
            string screen = Run("hub settings");
            // Every config key of the plug-in must appear on the settings screen.
            foreach (ConfigDefinition key in Chainloader.Plugins[0].Config.Keys) Assert.Contains(key.Key, screen);
            Run("set \"Blend seconds\" 2");
            Assert.Contains("Blend seconds = 2", Cfg());
        }

        [Fact]
        public void TestHookCommandsRunAndRefuseBadInput()
        {
            Assert.Equal("3 passed, 0 failed", Run("ComfortMagicBubbles.selftest"));
            Assert.Equal("no player 'Nobody'", Run("ComfortMagicBubbles.bubble.give Nobody Staff_shield"));
            Assert.Contains("Unknown", Run("ComfortMagicBubbles.nope"), StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void DebugLogTurnsTheVerboseLinesOnAndOff()
        {
            var lines = new List<string>();
            Action<string> seen = lines.Add;
            // LineWritten is static, so the handler is removed in finally; otherwise it would keep
            // collecting lines in later tests.
            ManualLogSource.LineWritten += seen;
            try
            {
                Run("ComfortMagicBubbles.bubble.give me Staff_shield");
                // Verbose lines appear only after DebugLog Enable is turned on, and the next
                // command then logs them.
                Assert.DoesNotContain(lines, l => l.Contains("[verbose]"));
                Set("DebugLog", "Enable", true);
                Run("ComfortMagicBubbles.bubble.clear me Staff_shield");
                Assert.Contains(lines, l => l.Contains("[verbose]"));
            }
            finally
            {
                ManualLogSource.LineWritten -= seen;
            }
        }
    }
}
