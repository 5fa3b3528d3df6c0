/*
 * Checks the pure bubble rules with no game loaded: fade targets and causes, the camera ramp and
 * the blend step, the per-target and per-player colour book, hex parsing, prefab names and
 * wearers, pattern labels and the look's scaling. Each test builds its inputs directly and asserts
 * exact values to three decimals, so the expected numbers pin down the formulas. Rules() gives two
 * enabled fades, crowd at 30 % and interior at 50 %, so a test can see which one wins.
 */
using ComfortMagicBubbles.Features.Bubbles.Domain;
using Xunit;

namespace ComfortMagicBubbles.Tests
{
    /// <summary>The pure rules the jobs rest on: fading, colours, prefab names, patterns and looks.</summary>
    public class DomainRulesTests
    {
        private static BubbleFadeSettings Rules() => new BubbleFadeSettings
        {
            Crowd = new BubbleFadeRule(true, 30),
            Interior = new BubbleFadeRule(true, 50),
        };

        [Fact]
        public void FadeTargetTakesTheLowestApplyingRuleAndNightDimsOnlyTheLight()
        {
            // Crowd at 30 % and interior at 50 % both apply here, and the result is 0.3, the lower
            // one. Night adds its cause but leaves opacity at 0.3.
            BubbleFadeSettings settings = Rules();
            var crowdedIndoors = new BubbleFadeFacts { InCrowdArea = true, BubbledCharactersNearby = 3, Indoors = true, Night = true };
            BubbleFade fade = BubbleFadeRules.Target(settings, crowdedIndoors);
            Assert.Equal(0.3f, fade.Opacity, 3);
            Assert.Equal(0.3f, fade.Light, 3);
            Assert.Equal(BubbleFadeCauses.Crowd | BubbleFadeCauses.Interior | BubbleFadeCauses.Night,
                BubbleFadeRules.Causes(settings, crowdedIndoors));

            // With these settings, two bubbled characters nearby are not a crowd, though three
            // were.
            var twoNearby = new BubbleFadeFacts { InCrowdArea = true, BubbledCharactersNearby = 2 };
            Assert.Equal(BubbleFade.None, BubbleFadeRules.Target(settings, twoNearby));
            Assert.Equal(BubbleFadeCauses.None, BubbleFadeRules.Causes(settings, twoNearby));

            // Turning off the whole fade must clear both the target and the causes, even when
            // every fact still applies.
            settings.Enabled = false;
            Assert.Equal(BubbleFade.None, BubbleFadeRules.Target(settings, crowdedIndoors));
            Assert.Equal(BubbleFadeCauses.None, BubbleFadeRules.Causes(settings, crowdedIndoors));
        }

        [Fact]
        public void CameraCloseFadesFromTheStartDistanceToTheShell()
        {
            var settings = new BubbleFadeSettings();
            float At(float distance, float radius = 1f) =>
                BubbleFadeRules.CameraClose(settings, new BubbleFadeFacts { CameraDistanceMetres = distance, BubbleRadiusMetres = radius });
            // The ramp runs from 0.3 at or inside a 1 m shell to 1 at 5 m. 2.5 m gives 0.65,
            // halfway between 0.3 and 1.
            Assert.Equal(0.3f, At(0.5f), 3);
            Assert.Equal(0.65f, At(2.5f), 3);
            Assert.Equal(1f, At(5f), 3);
            // A zero radius gives no camera fade, even at 0.5 m.
            Assert.Equal(1f, At(0.5f, 0f), 3);
            // A zero start distance turns the camera fade off, so 1.5 m gives 1.
            settings.CameraStartMetres = 0f;
            Assert.Equal(1f, At(1.5f), 3);
            Assert.Equal(BubbleFadeCauses.CameraClose,
                BubbleFadeRules.Causes(new BubbleFadeSettings(), new BubbleFadeFacts { CameraDistanceMetres = 2f, BubbleRadiusMetres = 1f }));
        }

        [Fact]
        public void BlendStepCoversTheWholeRangeInTheSetSeconds()
        {
            // Step moves the whole 0..1 range in the given seconds. With 0.5 s and 0.1 s elapsed
            // it moves 0.2, so 1 goes to 0.8.
            Assert.Equal(0.8f, BubbleFadeRules.Step(1f, 0.3f, 0.1f, 0.5f), 3);
            // A step of 0.2 from 0.4 would pass 0.3, so it stops at the target.
            Assert.Equal(0.3f, BubbleFadeRules.Step(0.4f, 0.3f, 0.1f, 0.5f), 3);
            // Zero blend seconds jumps straight to the target.
            Assert.Equal(0.3f, BubbleFadeRules.Step(1f, 0.3f, 0.1f, 0f), 3);
            // Negative elapsed time leaves the value where it is.
            Assert.Equal(1f, BubbleFadeRules.Step(1f, 0.3f, -1f, 0.5f), 3);
            // The BubbleFade overload steps opacity and light alike. From 1, a quarter second of a
            // half-second blend moves 0.5, giving 0.5.
            BubbleFade step = BubbleFadeRules.Step(BubbleFade.None, new BubbleFade(0.3f, 0.3f), 0.25f, 0.5f);
            Assert.Equal(0.5f, step.Opacity, 3);
            Assert.Equal(0.5f, step.Light, 3);
        }

        [Fact]
        public void ColourBookSeedsPlayersFromOtherPlayersAndResolvesByTarget()
        {
            var book = new BubbleColorBook();
            var green = new BubbleColorChoice(false, new BubbleRgb(0, 255, 0));
            book.SetRow(BubbleTarget.OtherPlayer, green);
            book.SetRow(BubbleTarget.Tame, new BubbleColorChoice(false, new BubbleRgb(1, 2, 3)));
            // A new name gives true once. Repeating the name, or giving a blank one, adds nothing
            // and gives false.
            Assert.True(book.EnsurePlayer("Bob"));
            Assert.False(book.EnsurePlayer("Bob"));
            Assert.False(book.EnsurePlayer(" "));
            // The new player row copies the OtherPlayer colour but has game colour switched on, as
            // Bob's row shows.
            Assert.True(book.GetPlayer("Bob").UseGameColor);
            Assert.Equal(green.Color, book.GetPlayer("Bob").Color);

            // PlayerNames keeps the order in which players were added, not alphabetical order.
            book.SetPlayer("Ann", new BubbleColorChoice(false, new BubbleRgb(9, 9, 9)));
            Assert.Equal(new[] { "Bob", "Ann" }, book.PlayerNames);
            Assert.Equal(new BubbleRgb(9, 9, 9), book.Resolve(BubbleTarget.OtherPlayer, "Ann").Color);
            // A name with no row of its own falls back to the OtherPlayer row.
            Assert.Equal(green, book.Resolve(BubbleTarget.OtherPlayer, "Stranger"));
            // The Tame row ignores the name passed in.
            Assert.Equal(new BubbleRgb(1, 2, 3), book.Resolve(BubbleTarget.Tame, "Ann").Color);
            // A row that was never set gives the game's colour.
            Assert.True(book.Resolve(BubbleTarget.Creature, null).UseGameColor);
        }

        /// <summary>
        /// Every failed parse leaves the colour white (255, 255, 255).
        /// </summary>
        [Theory]
        [InlineData("#FF8000", true, 255, 128, 0)]
        [InlineData("  ##ff8000 ", true, 255, 128, 0)]
        [InlineData("#F80", false, 255, 255, 255)]
        [InlineData("+FFFFF", false, 255, 255, 255)]
        [InlineData(null, false, 255, 255, 255)]
        public void HexParsingTakesExactlySixDigits(string text, bool ok, int r, int g, int b)
        {
            // Surrounding spaces and repeated '#' signs are accepted. Three digits and any non-hex
            // character are rejected.
            Assert.Equal(ok, BubbleRgb.TryParseHex(text, out BubbleRgb colour));
            Assert.Equal(new BubbleRgb(r, g, b), colour);
            // ToHex clamps each channel to 0..255, so 300 becomes FF and -4 becomes 00, and writes
            // upper case.
            Assert.Equal("#FF8000", new BubbleRgb(300, 128, -4).ToHex());
        }

        [Fact]
        public void PrefabNamesGiveKindsAndWearersGiveTargets()
        {
            // The kind is found after trimming spaces and removing a trailing "(Clone)". Anything
            // else after the name makes the match fail.
            Assert.True(BubbleRules.TryGetKind("vfx_FrostOrbs(Clone)", out BubbleKind kind));
            Assert.Equal(BubbleKind.FrostOrbs, kind);
            Assert.True(BubbleRules.TryGetKind(" vfx_GoblinShield ", out kind));
            Assert.Equal(BubbleKind.GoblinShield, kind);
            Assert.True(BubbleRules.TryGetKind("vfx_StaffShield", out kind));
            Assert.Equal(BubbleKind.StaffShield, kind);
            Assert.False(BubbleRules.TryGetKind("vfx_StaffShield(Clone)x", out _));
            Assert.False(BubbleRules.TryGetKind("vfx_StaffShieldX", out _));
            Assert.False(BubbleRules.TryGetKind(null, out _));

            // With the first flag true, the second flag picks Self over OtherPlayer. With the
            // first false, (true, true) gives Tame and all false gives Creature.
            Assert.Equal(BubbleTarget.Self, BubbleRules.Classify(true, true, true));
            Assert.Equal(BubbleTarget.OtherPlayer, BubbleRules.Classify(true, false, true));
            Assert.Equal(BubbleTarget.Tame, BubbleRules.Classify(false, true, true));
            Assert.Equal(BubbleTarget.Creature, BubbleRules.Classify(false, false, false));
        }

        [Fact]
        public void PatternLabelsFollowTheEnumAndMapBack()
        {
            // One label per enum value, in enum order, from "Game's default" to the invisible
            // pattern.
            var labels = BubblePatterns.Labels();
            Assert.Equal("Game's default", labels[0]);
            Assert.Equal("Invisible - no bubble", labels[labels.Count - 1]);
            Assert.Equal(System.Enum.GetValues(typeof(BubblePattern)).Length, labels.Count);
            foreach (BubblePattern p in System.Enum.GetValues(typeof(BubblePattern)))
            {
                Assert.Equal(p, BubblePatterns.FromLabel(BubblePatterns.Info(p).Label));
            }
            // Label matching is exact, so lower-case "hex" falls back to GameDefault.
            Assert.Equal(BubblePattern.GameDefault, BubblePatterns.FromLabel("hex"));
        }

        [Fact]
        public void LookScalesAlphaAndLightByOpacityAndFade()
        {
            // Opacity 50 with clear glass, reflection 80 and the game pattern, faded to opacity
            // 0.5 and light 0.4.
            var look = new BubbleLook(50, true, 80, BubblePatternSettings.Game).WithFade(new BubbleFade(0.5f, 0.4f));
            // 0.8 halved by the 50 % opacity, then halved again by the fade's 0.5, gives 0.2.
            Assert.Equal(0.2f, look.ScaleAlpha(0.8f), 3);
            Assert.Equal(0.4f, look.ScaleIntensity(4f), 3);
            Assert.True(look.UsesClearGlass);
            Assert.False(look.IsGameOpacity);
            // Hidden() keeps the look but makes every alpha zero.
            Assert.Equal(0f, look.Hidden().ScaleAlpha(1f));

            // Opacity 150 is clamped to 100, which counts as the game's own opacity. Pattern
            // density 100 comes back as 25.
            var full = new BubbleLook(150, false, 100, new BubblePatternSettings(BubblePattern.Hex, 100, 100, 10));
            Assert.Equal(100, full.OpacityPercent);
            Assert.True(full.IsGameOpacity);
            Assert.False(full.UsesClearGlass);
            Assert.Equal(25, full.Pattern.DensityPercent);
        }
    }
}
