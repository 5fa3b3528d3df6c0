/*
 * Checks the settings layer end to end against a real BepInEx config file on a temporary path.
 * Colour rows are read back from text already in the file, and fade settings are rebuilt whenever
 * an entry changes. A second class drives the page model of the running feature through every
 * setter, then reads the saved file to confirm each value was written.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using ComfortMagicBubbles.Configuration;
using ComfortMagicBubbles.Features.Bubbles.Domain;
using ComfortMagicBubbles.Features.Bubbles.Infrastructure;
using ComfortMagicBubbles.Presentation.Hub.ViewModels;
using ComfortMagicBubbles.Ui;
using Xunit;

namespace ComfortMagicBubbles.Tests
{
    /// <summary>The settings behind the jobs: rows restored from the .cfg, settings rebuilt on change.</summary>
    public class SettingsRulesTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own instance and so its own file name, so tests never read each
        /// other's entries.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "cmb-" + Guid.NewGuid().ToString("N") + ".cfg");

        /// <summary>
        /// Runs after each test, so the temporary file does not outlive it.
        /// </summary>
        public void Dispose() => File.Delete(_path);

        [Fact]
        public void SavedPlayerRowsAreRestoredAndAChangedEntryIsReadAgain()
        {
            // Written before the ConfigFile is opened, so the player row exists only in the file
            // text and Bind has to restore it from there.
            File.WriteAllText(_path, "[Staff of Shield - Player: Ann]\nDefault color = false\nRed = 10\nGreen = 20\nBlue = 30\n");
            var config = new ConfigFile(_path, true);
            var colours = new BubbleColorSettings(config);
            Assert.True(colours.Bind());

            // Rows belong to one bubble kind: Ann's section is under Staff of Shield, so Frost
            // Orbs must not show her.
            Assert.Contains("Player: Ann", colours.RowsOf(BubbleKind.StaffShield).Select(r => r.Key));
            Assert.DoesNotContain("Player: Ann", colours.RowsOf(BubbleKind.FrostOrbs).Select(r => r.Key));
            BubbleColorChoice ann = colours.Resolve(BubbleKind.StaffShield, BubbleTarget.OtherPlayer, "Ann");
            Assert.False(ann.UseGameColor);
            // Traced: red 10, green 20 and blue 30 become hex 0A, 14 and 1E.
            Assert.Equal("#0A141E", ann.Color.ToHex());

            int changes = 0;
            // Counts events from now on, so rows bound at startup do not add to the total.
            colours.Changed += () => changes++;
            ((ConfigEntry<int>)config[new ConfigDefinition("Staff of Shield - Yourself", "Red")]).Value = 0;
            ((ConfigEntry<bool>)config[new ConfigDefinition("Staff of Shield - Yourself", "Default color")]).Value = false;
            // Two entries were written, and each one raised Changed once.
            Assert.Equal(2, changes);
            // Red is now 0 while green and blue still resolve to 255, which gives #00FFFF; the
            // colour only shows because Default color was turned off.
            Assert.Equal("#00FFFF", colours.Resolve(BubbleKind.StaffShield, BubbleTarget.Self, null).Color.ToHex());
            // Ann's row was already restored from the file, and EnsurePlayer returns false for it.
            Assert.False(colours.EnsurePlayer(BubbleKind.StaffShield, "Ann"));
        }

        [Fact]
        public void FadeSettingsAreRebuiltWhenAnEntryChanges()
        {
            var config = new ConfigFile(_path, true);
            var fade = new BubbleFadeConfig();
            // No file text exists here, so every fade value comes from the defaults Bind creates.
            Assert.True(fade.Bind(config));
            Assert.True(fade.Current.Enabled);

            ((ConfigEntry<int>)config[new ConfigDefinition(BubbleFadeConfig.Section, BubbleFadeConfig.InteriorFadeToKey)]).Value = 60;
            // Current is read again after the write, which shows the settings were rebuilt and not
            // cached.
            Assert.Equal(60, fade.Current.Interior.FadeToPercent);
            fade.EnableEntry.Value = false;
            Assert.False(fade.Current.Enabled);
        }
    }

    /// <summary>The hub page model of the running feature: every setter writes its config entry.</summary>
    public class PageModelTests : HostedGame
    {
        [Fact]
        public void EveryPageSetterWritesItsEntry()
        {
            // Built from the live feature instance, so each setter below writes to the config that
            // HostedGame is running.
            BubblesPage page = BubblesPageModel.Build(BubblesFeature.Instance);
            BubbleKindPage shield = page.Kinds.First(k => k.Title == Shield);
            shield.OnOpacity(40);
            shield.OnDistortionFree(true);
            shield.OnReflection(70);
            shield.Rows.First(r => r.Label == "Yourself").OnHex("#102030");
            shield.Rows.First(r => r.Label == "Tamed animals").OnUseGame(false);
            // The last pattern choice appears in the saved file as "Pattern = Invisible".
            shield.Pattern.OnChosen(shield.Pattern.Choices.Last());
            shield.Pattern.OnStrength(50);
            page.AutoFade.OnEnabled(false);
            page.AutoFade.Blend.OnValue(2f);
            FadeRulePage crowd = page.AutoFade.Rules.First(r => r.Title == "Crowd");
            crowd.OnOn(false);
            crowd.OnFadeTo(55);
            // The first number of the Crowd rule is saved under the key "Crowd - Characters".
            crowd.Numbers.First().OnValue(5f);

            // Reads the saved text back, so each value must have reached the file and not only the
            // page model.
            string cfg = Cfg();
            // "Red = 16" comes from the hex #102030, since 0x10 is 16.
            foreach (string line in new[] { "Opacity = 40", "Distortion-free = true", "Reflection = 70", "Red = 16",
                         "Pattern = Invisible", "Pattern strength = 50", "Blend seconds = 2",
                         "Crowd - Enabled = false", "Crowd - Fade to = 55", "Crowd - Characters = 5" })
                Assert.Contains(line, cfg);
            // Boolean settings are also checked directly on the entries.
            Assert.False(BubblesFeature.Instance.Fade.EnableEntry.Value);
            Assert.False(BubblesFeature.Instance.Colors.RowsOf(BubbleKind.StaffShield)
                .First(r => r.Key == "Tamed animals").Value.UseGame.Value);
        }
    }
}
