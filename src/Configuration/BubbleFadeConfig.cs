/*
 * Binds the BepInEx settings that drive the bubble overlay: the auto-fade rules, a look block per
 * bubble kind, colour blocks, and the mod-wide switches. BubbleFadeConfig binds its entries once
 * and subscribes each one to Rebuild, so any change replaces Current with a new BubbleFadeSettings
 * built from every entry. It also exposes the same entries as FadeRuleEntries rows, whose
 * FadeNumberEntry get/set pairs let a settings screen edit int and float entries through one float
 * interface. BubbleLookSettings keeps one entry per kind per setting and assembles a BubbleLook on
 * demand, while BubbleRowEntries handles one colour block with hex conversion. Each Bind returns a
 * small self-check rather than throwing.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using ComfortMagicBubbles.Features.Bubbles.Domain;
using KydlCore.Common;

namespace ComfortMagicBubbles.Configuration
{
    /// <summary>
    /// The auto-fade settings: one master switch, the blend speed, and one enable switch, fade-to
    /// percentage and small parameter cluster per rule (crowd, interior, camera close, mounted, aiming,
    /// building, night). <see cref="Current"/> is rebuilt whenever any of the entries changes.
    /// </summary>
    internal sealed class BubbleFadeConfig
    {
        /// <summary>
        /// These strings are the section and key names stored in the config file; changing one
        /// binds a fresh entry at its default, so a value saved under the old name is no longer
        /// read.
        /// </summary>
        internal const string Section = "Auto-fade";
        internal const string EnableKey = "Enable";
        internal const string BlendKey = "Blend seconds";
        internal const string CrowdOnKey = "Crowd - Enabled";
        internal const string CrowdFadeToKey = "Crowd - Fade to";
        internal const string CrowdCountKey = "Crowd - Characters";
        internal const string CrowdRadiusKey = "Crowd - Radius";
        internal const string InteriorOnKey = "Interior - Enabled";
        internal const string InteriorFadeToKey = "Interior - Fade to";
        internal const string CameraOnKey = "Camera close - Enabled";
        internal const string CameraFadeToKey = "Camera close - Fade to";
        internal const string CameraStartKey = "Camera close - Start distance";
        internal const string MountedOnKey = "Mounted - Enabled";
        internal const string MountedFadeToKey = "Mounted - Fade to";
        internal const string AimingOnKey = "Aiming - Enabled";
        internal const string AimingFadeToKey = "Aiming - Fade to";
        internal const string BuildingOnKey = "Building - Enabled";
        internal const string BuildingFadeToKey = "Building - Fade to";
        internal const string NightOnKey = "Night - Enabled";
        internal const string NightFadeToKey = "Night - Fade to";

        /// <summary>
        /// All of these stay null until Bind runs; Rebuild reads every one of them, so it can only
        /// run after Bind has created them all.
        /// </summary>
        private ConfigEntry<bool> _enable;
        private ConfigEntry<bool> _crowdOn;
        private ConfigEntry<bool> _interiorOn;
        private ConfigEntry<bool> _cameraOn;
        private ConfigEntry<bool> _mountedOn;
        private ConfigEntry<bool> _aimingOn;
        private ConfigEntry<bool> _buildingOn;
        private ConfigEntry<bool> _nightOn;
        private ConfigEntry<int> _crowdFadeTo;
        private ConfigEntry<int> _crowdCount;
        private ConfigEntry<int> _interiorFadeTo;
        private ConfigEntry<int> _cameraFadeTo;
        private ConfigEntry<int> _mountedFadeTo;
        private ConfigEntry<int> _aimingFadeTo;
        private ConfigEntry<int> _buildingFadeTo;
        private ConfigEntry<int> _nightFadeTo;
        private ConfigEntry<float> _blend;
        private ConfigEntry<float> _crowdRadius;
        private ConfigEntry<float> _cameraStart;

        /// <summary>The master switch entry.</summary>
        internal ConfigEntry<bool> EnableEntry { get { return _enable; } }

        /// <summary>The blend-seconds entry as a number row (null when unbound).</summary>
        internal FadeNumberEntry BlendEntry { get { return _blend == null ? null : FadeNumberEntry.Of("Blend (seconds)", _blend,
            BubbleFadeSettings.MinBlendSeconds, BubbleFadeSettings.MaxBlendSeconds); } }

        /// <summary>
        /// Creates the entries on <paramref name="config"/> once. Binding again only rebuilds
        /// <see cref="Current"/> from the entries already bound.
        /// </summary>
        internal bool Bind(ConfigFile config)
        {
            // _enable doubles as the "already bound" guard: only the first call creates entries,
            // subscribes Rebuild and builds Rules, so later calls add no second handler to any
            // entry.
            if (_enable == null)
            {
                // One shared range object bounds every fade-to percentage, so all seven rules
                // accept the same span.
                AcceptableValueRange<int> percent = new AcceptableValueRange<int>(BubbleFadeRule.MinPercent,
                    BubbleFadeRule.MaxPercent);
                // The master switch is bound first but subscribed to Rebuild only near the end of
                // this block, by the separate Watch(_enable) call.
                _enable = config.Bind(Section, EnableKey, true,
                    "Auto-fade: bubbles dim by themselves in situations where they block the view (the rules "
                    + "below). OFF: no rule dims anything; the Opacity settings still apply.");
                // Watch subscribes Rebuild and hands the entry back, so binding and subscribing
                // happen in one expression per entry.
                _blend = Watch(config.Bind(Section, BlendKey, BubbleFadeSettings.DefaultBlendSeconds, new ConfigDescription(
                    "How long a full fade takes, in seconds (0 = at once). Fading in and out both blend at this speed.",
                    new AcceptableValueRange<float>(BubbleFadeSettings.MinBlendSeconds, BubbleFadeSettings.MaxBlendSeconds))));
                _crowdOn = Watch(config.Bind(Section, CrowdOnKey, true,
                    "Crowd rule: when several players or tamed animals near you wear a bubble at the same "
                    + "time, their bubbles (and yours) dim."));
                // Every rule's fade-to entry starts at the same default and uses the shared
                // percent range; 100 leaves a bubble as it is and 0 hides it.
                _crowdFadeTo = Watch(config.Bind(Section, CrowdFadeToKey, BubbleFadeRule.DefaultFadeToPercent,
                    new ConfigDescription(
                    "Crowd rule: how far the bubbles dim, in percent of their normal look (100 = not at all, 0 = invisible).",
                    percent)));
                // Crowd count and radius use their own ranges; the same bounds are repeated below
                // for the Rules rows so the UI rows match what the config accepts.
                _crowdCount = Watch(config.Bind(Section, CrowdCountKey, BubbleFadeSettings.DefaultCrowdCount, new ConfigDescription(
                    "Crowd rule: how many characters with a bubble make a crowd. Players and tamed animals count, "
                    + "you included while you wear a bubble.", new AcceptableValueRange<int>(
                        BubbleFadeSettings.MinCrowdCount, BubbleFadeSettings.MaxCrowdCount))));
                _crowdRadius = Watch(config.Bind(Section, CrowdRadiusKey, BubbleFadeSettings.DefaultCrowdRadiusMetres,
                    new ConfigDescription(
                    "Crowd rule: characters with a bubble are counted within this distance of you, in metres.",
                    new AcceptableValueRange<float>(BubbleFadeSettings.MinCrowdRadiusMetres,
                        BubbleFadeSettings.MaxCrowdRadiusMetres))));
                _interiorOn = Watch(config.Bind(Section, InteriorOnKey, true,
                    "Interior rule: every bubble dims while you are inside a dungeon, cave or any other interior."));
                _interiorFadeTo = Watch(config.Bind(Section, InteriorFadeToKey, BubbleFadeRule.DefaultFadeToPercent,
                    new ConfigDescription(
                    "Interior rule: how far the bubbles dim, in percent of their normal look "
                    + "(100 = not at all, 0 = invisible).", percent)));
                _cameraOn = Watch(config.Bind(Section, CameraOnKey, true,
                    "Camera rule: a bubble dims more and more the closer the camera comes to it, and is fully "
                    + "dimmed with the camera at or inside its shell."));
                _cameraFadeTo = Watch(config.Bind(Section, CameraFadeToKey, BubbleFadeRule.DefaultFadeToPercent,
                    new ConfigDescription(
                    "Camera rule: how far a bubble dims with the camera at its shell, in percent of its normal "
                    + "look (100 = not at all, 0 = invisible).", percent)));
                // The camera start distance is a float in metres with its own range; it feeds both
                // Current.CameraStartMetres and the "Starts" number row.
                _cameraStart = Watch(config.Bind(Section, CameraStartKey, BubbleFadeSettings.DefaultCameraStartMetres,
                    new ConfigDescription(
                    "Camera rule: the dimming starts this far outside the shell, in metres (0 = only at the shell).",
                    new AcceptableValueRange<float>(BubbleFadeSettings.MinCameraStartMetres,
                        BubbleFadeSettings.MaxCameraStartMetres))));
                _mountedOn = Watch(config.Bind(Section, MountedOnKey, true,
                    "Mounted rule: while you ride, your bubble and your mount's bubble dim."));
                _mountedFadeTo = Watch(config.Bind(Section, MountedFadeToKey, BubbleFadeRule.DefaultFadeToPercent,
                    new ConfigDescription(
                    "Mounted rule: how far the bubbles dim, in percent of their normal look "
                    + "(100 = not at all, 0 = invisible).", percent)));
                _aimingOn = Watch(config.Bind(Section, AimingOnKey, true,
                    "Aiming rule: your own bubble dims while you draw a bow (a charging staff cannot be told "
                    + "apart from the game's data)."));
                _aimingFadeTo = Watch(config.Bind(Section, AimingFadeToKey, BubbleFadeRule.DefaultFadeToPercent,
                    new ConfigDescription(
                    "Aiming rule: how far your bubble dims, in percent of its normal look "
                    + "(100 = not at all, 0 = invisible).", percent)));
                _buildingOn = Watch(config.Bind(Section, BuildingOnKey, true,
                    "Building rule: your own bubble dims while you have the hammer out (build mode)."));
                _buildingFadeTo = Watch(config.Bind(Section, BuildingFadeToKey, BubbleFadeRule.DefaultFadeToPercent,
                    new ConfigDescription(
                    "Building rule: how far your bubble dims, in percent of its normal look "
                    + "(100 = not at all, 0 = invisible).", percent)));
                _nightOn = Watch(config.Bind(Section, NightOnKey, true,
                    "Night rule: at night the light of the bubbles dims (the shell itself stays as it is)."));
                _nightFadeTo = Watch(config.Bind(Section, NightFadeToKey, BubbleFadeRule.DefaultFadeToPercent,
                    new ConfigDescription(
                    "Night rule: how far the bubble light dims, in percent of its normal brightness "
                    + "(100 = not at all, 0 = dark).", percent)));

                // Subscribes the master switch, which was bound without Watch, so toggling
                // auto-fade also rebuilds Current.
                Watch(_enable);

                // The number rows take the same bounds as the acceptable ranges bound above.
                Rules = new FadeRuleEntries[]
                {
                    new FadeRuleEntries("Crowd", "Several bubbled players / tames close together.",
                        _crowdOn, _crowdFadeTo,
                        FadeNumberEntry.Of("Characters", _crowdCount,
                            BubbleFadeSettings.MinCrowdCount, BubbleFadeSettings.MaxCrowdCount),
                        FadeNumberEntry.Of("Radius (m)", _crowdRadius,
                            BubbleFadeSettings.MinCrowdRadiusMetres, BubbleFadeSettings.MaxCrowdRadiusMetres)),
                    new FadeRuleEntries("Interior", "Inside a dungeon, cave or any other interior.",
                        _interiorOn, _interiorFadeTo),
                    new FadeRuleEntries("Camera close", "The camera comes close to a bubble.",
                        _cameraOn, _cameraFadeTo,
                        FadeNumberEntry.Of("Starts (m outside the shell)", _cameraStart,
                            BubbleFadeSettings.MinCameraStartMetres, BubbleFadeSettings.MaxCameraStartMetres)),
                    new FadeRuleEntries("Mounted", "While you ride: your and your mount's bubble.",
                        _mountedOn, _mountedFadeTo),
                    new FadeRuleEntries("Aiming", "While you draw a bow: your bubble.",
                        _aimingOn, _aimingFadeTo),
                    new FadeRuleEntries("Building", "With the hammer out: your bubble.",
                        _buildingOn, _buildingFadeTo),
                    new FadeRuleEntries("Night", "At night: only the light of the bubbles.",
                        _nightOn, _nightFadeTo)
                };

            }
            // Runs on every Bind, first or repeated, so Current reflects the values loaded from
            // the file instead of the Enabled = false placeholder it starts with.
            Rebuild(null, EventArgs.Empty);
            // Self-check: the first and last bound entries exist and Current.Enabled matches the
            // master entry, showing that Rebuild ran against the bound entries.
            return _enable != null && _nightFadeTo != null && Current.Enabled == _enable.Value;
        }

        /// <summary>
        /// Each call adds one Rebuild handler; since only the guarded first Bind calls it, each
        /// entry ends up with exactly one.
        /// </summary>
        private ConfigEntry<T> Watch<T>(ConfigEntry<T> entry)
        {
            entry.SettingChanged += Rebuild;
            return entry;
        }

        /// <summary>The rule rows, in display order (empty until bound).</summary>
        internal IList<FadeRuleEntries> Rules { get; private set; } = new FadeRuleEntries[0];

        /// <summary>
        /// Builds a whole new settings object from every entry rather than updating just the
        /// changed field, so Current always holds one consistent set; for example Crowd On = true
        /// with Fade to = 40 becomes new BubbleFadeRule(true, 40).
        /// </summary>
        private void Rebuild(object sender, EventArgs e)
        {
            Current = new BubbleFadeSettings
            {
                Enabled = _enable.Value,
                BlendSeconds = _blend.Value,
                Crowd = new BubbleFadeRule(_crowdOn.Value, _crowdFadeTo.Value),
                CrowdCount = _crowdCount.Value,
                CrowdRadiusMetres = _crowdRadius.Value,
                Interior = new BubbleFadeRule(_interiorOn.Value, _interiorFadeTo.Value),
                CameraClose = new BubbleFadeRule(_cameraOn.Value, _cameraFadeTo.Value),
                CameraStartMetres = _cameraStart.Value,
                Mounted = new BubbleFadeRule(_mountedOn.Value, _mountedFadeTo.Value),
                Aiming = new BubbleFadeRule(_aimingOn.Value, _aimingFadeTo.Value),
                Building = new BubbleFadeRule(_buildingOn.Value, _buildingFadeTo.Value),
                Night = new BubbleFadeRule(_nightOn.Value, _nightFadeTo.Value)
            };
            // "0.##" prints at most two decimals without trailing zeros (1.25 stays "1.25", 1.0
            // becomes "1"), and "0.#" prints one decimal for the metre values.
            ModLog.Verbose("BubbleFadeConfig: auto-fade " + (Current.Enabled ? "on" : "off")
                + ", blend " + Current.BlendSeconds.ToString("0.##") + " s; "
                + "crowd " + Describe(Current.Crowd) + " from " + Current.CrowdCount + " character(s) within "
                + Current.CrowdRadiusMetres.ToString("0.#") + " m; interior " + Describe(Current.Interior) + "; "
                + "camera " + Describe(Current.CameraClose) + " from " + Current.CameraStartMetres.ToString("0.#") + " m; "
                + "mounted " + Describe(Current.Mounted) + "; aiming " + Describe(Current.Aiming) + "; "
                + "building " + Describe(Current.Building) + "; night " + Describe(Current.Night));
        }

        /// <summary>
        /// Formats one rule for the log; On = true with FadeToPercent = 40 gives "on -&gt; 40 %".
        /// </summary>
        private static string Describe(BubbleFadeRule rule)
        {
            return (rule.On ? "on" : "off") + " -> " + rule.FadeToPercent + " %";
        }

        /// <summary>The settings the overlay feature reads, rebuilt whenever any of the entries changes.</summary>
        internal BubbleFadeSettings Current { get; private set; } = new BubbleFadeSettings { Enabled = false };
    }

    /// <summary>The display names the bubble look settings use (kind and wearer rows).</summary>
    internal static class BubbleLabels
    {
        /// <summary>
        /// The returned label is also used to build the config section names in BubbleLookSettings,
        /// so changing the text moves those settings to a new section. Any kind other than the two
        /// named staffs falls to the default label.
        /// </summary>
        internal static string Kind(BubbleKind kind)
        {
            switch (kind)
            {
                case BubbleKind.StaffShield: return "Staff of Shield";
                case BubbleKind.FrostOrbs: return "Staff of Frost Orbs";
                default: return "Goblin Shaman shield";
            }
        }

        /// <summary>
        /// Target labels for wearer rows; any value other than the three named cases falls to
        /// "Other creatures".
        /// </summary>
        internal static string Target(BubbleTarget target)
        {
            switch (target)
            {
                case BubbleTarget.Self: return "Yourself";
                case BubbleTarget.OtherPlayer: return "Other players";
                case BubbleTarget.Tame: return "Tamed animals";
                default: return "Other creatures";
            }
        }
    }

    /// <summary>
    /// The per-bubble look settings: for each bubble kind an opacity percent, a distortion-free switch,
    /// a reflection percent, a pattern and the pattern's strength, speed and density percents. A bubble
    /// that was never bound reads as the game's look.
    /// </summary>
    internal sealed class BubbleLookSettings
    {
        /// <summary>
        /// Seven parallel dictionaries keyed by bubble kind; Bind fills all of them in the same
        /// loop pass, and Get relies on a kind in _opacity also being in every other dictionary.
        /// </summary>
        private readonly Dictionary<BubbleKind, ConfigEntry<int>> _opacity = new Dictionary<BubbleKind, ConfigEntry<int>>();
        private readonly Dictionary<BubbleKind, ConfigEntry<bool>> _distortionFree = new Dictionary<BubbleKind, ConfigEntry<bool>>();
        private readonly Dictionary<BubbleKind, ConfigEntry<int>> _reflection = new Dictionary<BubbleKind, ConfigEntry<int>>();
        private readonly Dictionary<BubbleKind, ConfigEntry<BubblePattern>> _pattern = new Dictionary<BubbleKind, ConfigEntry<BubblePattern>>();
        private readonly Dictionary<BubbleKind, ConfigEntry<int>> _strength = new Dictionary<BubbleKind, ConfigEntry<int>>();
        private readonly Dictionary<BubbleKind, ConfigEntry<int>> _speed = new Dictionary<BubbleKind, ConfigEntry<int>>();
        private readonly Dictionary<BubbleKind, ConfigEntry<int>> _density = new Dictionary<BubbleKind, ConfigEntry<int>>();

        /// <summary>
        /// Creates the look entries on <paramref name="config"/>, one section per bubble kind
        /// ("&lt;kind&gt; - Look").
        /// </summary>
        internal bool Bind(ConfigFile config)
        {
            // Enum.GetValues walks every declared BubbleKind, so a newly added kind gets its own
            // look block automatically, in a section named from its label.
            foreach (BubbleKind kind in Enum.GetValues(typeof(BubbleKind)))
            {
                // The section name is derived from the display label, so the label text is part of
                // how values are found in the file.
                string section = BubbleLabels.Kind(kind) + " - Look";
                string what = "the " + BubbleLabels.Kind(kind) + " bubble";
                // Indexer assignment replaces rather than adds, so a second Bind leaves one entry
                // per kind in each dictionary.
                _opacity[kind] = config.Bind(section, "Opacity", BubbleLook.MaxOpacity, new ConfigDescription(
                    "How opaque " + what + " is, in percent of the game's own opacity. 100 = unchanged, "
                    + "0 = invisible. Applies to every wearer (you, other players, tamed animals) and to "
                    + "every colour.", new AcceptableValueRange<int>(BubbleLook.MinOpacity, BubbleLook.MaxOpacity)));
                _distortionFree[kind] = config.Bind(section, "Distortion-free", false,
                    "ON: " + what + " no longer bends the view behind it (no refraction). OFF: the game's own "
                    + "look. Applies to every wearer and every colour.");
                // Reflection defaults to its maximum, which the description calls unchanged; any
                // lower value switches the game bubble to clear glass.
                _reflection[kind] = config.Bind(section, "Reflection", BubbleLook.MaxReflection, new ConfigDescription(
                    "How much of the game's own shine (reflection of the surroundings) " + what + " keeps, in percent. "
                    + "100 = unchanged; below 100 the game's bubble is drawn as clear glass (no light highlights), "
                    + "0 = no reflection. Applies to every wearer and every colour.",
                    new AcceptableValueRange<int>(BubbleLook.MinReflection, BubbleLook.MaxReflection)));
                _pattern[kind] = config.Bind(section, "Pattern", BubblePattern.GameDefault,
                    "The pattern drawn on " + what + ". GameDefault keeps the game's own bubble. "
                    + "The pattern uses your colour rows, opacity, reflection and distortion-free setting. "
                    + "Applies to every wearer.");
                // Strength, speed and density all default to Authored, so an untouched pattern
                // draws as designed.
                _strength[kind] = config.Bind(section, "Pattern strength", BubblePatternSettings.Authored, new ConfigDescription(
                    "How bright the pattern is, in percent of its authored brightness. 100 = as authored, 0 = no "
                    + "pattern (rim only).", new AcceptableValueRange<int>(BubblePatternSettings.MinStrength,
                        BubblePatternSettings.MaxStrength)));
                _speed[kind] = config.Bind(section, "Pattern speed", BubblePatternSettings.Authored, new ConfigDescription(
                    "How fast the pattern moves, in percent of its authored speed. 100 = as authored, 0 = standing "
                    + "still.", new AcceptableValueRange<int>(BubblePatternSettings.MinSpeed,
                        BubblePatternSettings.MaxSpeed)));
                _density[kind] = config.Bind(section, "Pattern density", BubblePatternSettings.Authored, new ConfigDescription(
                    "How large the pattern motifs are, in percent of the authored size. Higher = larger and fewer, "
                    + "lower = smaller and more.", new AcceptableValueRange<int>(BubblePatternSettings.MinDensity,
                        BubblePatternSettings.MaxDensity)));
            }
            // Self-check: the first four dictionaries hold the same non-zero number of kinds; the
            // three pattern-tuning dictionaries are not counted.
            return _opacity.Count == _distortionFree.Count && _opacity.Count == _reflection.Count
                && _opacity.Count == _pattern.Count && _opacity.Count > 0;
        }

        /// <summary>The opacity entry (null when the bubble is unknown).</summary>
        internal ConfigEntry<int> OpacityEntry(BubbleKind kind)
        {
            // Returns null rather than throwing for an unbound kind, so callers can skip such a
            // kind.
            return _opacity.TryGetValue(kind, out ConfigEntry<int> entry) ? entry : null;
        }

        /// <summary>The distortion-free entry (null when unknown).</summary>
        internal ConfigEntry<bool> DistortionFreeEntry(BubbleKind kind)
        {
            return _distortionFree.TryGetValue(kind, out ConfigEntry<bool> entry) ? entry : null;
        }

        /// <summary>The reflection entry (null when unknown).</summary>
        internal ConfigEntry<int> ReflectionEntry(BubbleKind kind)
        {
            return _reflection.TryGetValue(kind, out ConfigEntry<int> entry) ? entry : null;
        }

        /// <summary>The Pattern entry (null when unknown).</summary>
        internal ConfigEntry<BubblePattern> PatternEntry(BubbleKind kind)
        {
            return _pattern.TryGetValue(kind, out ConfigEntry<BubblePattern> entry) ? entry : null;
        }

        /// <summary>The Pattern strength entry (null when unknown).</summary>
        internal ConfigEntry<int> StrengthEntry(BubbleKind kind)
        {
            return _strength.TryGetValue(kind, out ConfigEntry<int> entry) ? entry : null;
        }

        /// <summary>The Pattern speed entry (null when unknown).</summary>
        internal ConfigEntry<int> SpeedEntry(BubbleKind kind)
        {
            return _speed.TryGetValue(kind, out ConfigEntry<int> entry) ? entry : null;
        }

        /// <summary>The Pattern density entry (null when unknown).</summary>
        internal ConfigEntry<int> DensityEntry(BubbleKind kind)
        {
            return _density.TryGetValue(kind, out ConfigEntry<int> entry) ? entry : null;
        }

        /// <summary>The look one bubble should wear; the game's look when the bubble was never bound.</summary>
        internal BubbleLook Get(BubbleKind kind)
        {
            // Only _opacity is probed; the other dictionaries are read with indexers, which works
            // because Bind fills them together. An unbound kind gets BubbleLook.Game.
            return _opacity.TryGetValue(kind, out ConfigEntry<int> opacity)
                ? new BubbleLook(opacity.Value, _distortionFree[kind].Value, _reflection[kind].Value,
                    new BubblePatternSettings(_pattern[kind].Value, _strength[kind].Value, _speed[kind].Value,
                        _density[kind].Value))
                : BubbleLook.Game;
        }
    }

    /// <summary>
    /// One colour block: a "use the game's colour" switch plus the three colour components,
    /// bound in the given section.
    /// </summary>
    internal sealed class BubbleRowEntries
    {
        /// <summary>
        /// The same four key names are reused in every colour section; only the section passed to
        /// the constructor keeps blocks apart.
        /// </summary>
        internal const string UseGameKey = "Default color";
        internal const string RedKey = "Red";
        internal const string GreenKey = "Green";
        internal const string BlueKey = "Blue";

        internal ConfigEntry<bool> UseGame { get; }
        internal ConfigEntry<int> Red { get; }
        internal ConfigEntry<int> Green { get; }
        internal ConfigEntry<int> Blue { get; }

        /// <summary>
        /// Binds the switch and the Red / Green / Blue entries in <paramref name="section"/>, seeded
        /// from <paramref name="seed"/>.
        /// </summary>
        internal BubbleRowEntries(ConfigFile config, string section, string what, BubbleColorChoice seed)
        {
            // All three components share one range, the BubbleRgb bounds (0-255 per the
            // descriptions).
            AcceptableValueRange<int> rgb = new AcceptableValueRange<int>(BubbleRgb.Min, BubbleRgb.Max);
            // The seed supplies only the defaults; with BepInEx Bind, a value already stored in
            // the file is kept over the seed.
            UseGame = config.Bind(section, UseGameKey, seed.UseGameColor,
                "ON: " + what + " keeps the game's own bubble colour and the Red / Green / Blue below are ignored. "
                + "OFF: the bubble uses the colour below. Default: ON.");
            Red = config.Bind(section, RedKey, seed.Color.R,
                new ConfigDescription("Red part (0-255) of the bubble colour for " + what
                    + ". Used only while 'Default color' is OFF.", rgb));
            Green = config.Bind(section, GreenKey, seed.Color.G,
                new ConfigDescription("Green part (0-255) of the bubble colour for " + what
                    + ". Used only while 'Default color' is OFF.", rgb));
            Blue = config.Bind(section, BlueKey, seed.Color.B,
                new ConfigDescription("Blue part (0-255) of the bubble colour for " + what
                    + ". Used only while 'Default color' is OFF.", rgb));
        }

        /// <summary>The block as a hex value; <see cref="SetHex"/> writes the colour numbers from one.</summary>
        internal string Hex { get { return new BubbleRgb(Red.Value, Green.Value, Blue.Value).ToHex(); } }
        /// <summary>
        /// Writes all three components only when the hex parses; on failure the row is left
        /// untouched. It returns true only if parsing succeeded and the row's hex read back
        /// afterwards equals the parsed colour's hex, so a write that did not stick also yields
        /// false.
        /// </summary>
        internal bool SetHex(string hex)
        {
            bool ok = BubbleRgb.TryParseHex(hex, out BubbleRgb parsed);
            if (ok)
            {
                Red.Value = parsed.R; Green.Value = parsed.G; Blue.Value = parsed.B;
            }
            // The section name in the log tells apart the many blocks that share identical key
            // names.
            ModLog.Verbose("BubbleRowEntries: SetHex('" + hex + "') in [" + Red.Definition.Section + "] - "
                + (ok ? "set, row is now " + Hex : "not a #RRGGBB colour, row left at " + Hex));
            return ok && Hex == parsed.ToHex();
        }

        /// <summary>
        /// Reads the red, green and blue entries even while UseGame is on, so the choice carries
        /// both the switch and the stored colour.
        /// </summary>
        internal BubbleColorChoice Read()
        {
            return new BubbleColorChoice(UseGame.Value, new BubbleRgb(Red.Value, Green.Value, Blue.Value));
        }
    }

    /// <summary>
    /// One number row of a rule: its label, its bounds, and the get/set pair over the backing entry
    /// (whole numbers for integer entries, rounded on set).
    /// </summary>
    internal sealed class FadeNumberEntry
    {
        /// <summary>
        /// Bounds and values are floats so one row type can present both integer and float entries;
        /// WholeNumbers tells the UI which kind it is.
        /// </summary>
        internal string Label { get; }
        internal float Min { get; }
        internal float Max { get; }
        internal bool WholeNumbers { get; }
        internal Func<float> Get { get; }
        internal Action<float> Set { get; }

        internal FadeNumberEntry(string label, float min, float max, bool wholeNumbers,
            Func<float> get, Action<float> set)
        {
            Label = label;
            Min = min;
            Max = max;
            WholeNumbers = wholeNumbers;
            Get = get;
            Set = set;
        }

        /// <summary>
        /// Integer rows round on set with Math.Round's default to-even rule, so 2.5 becomes 2 and
        /// 3.5 becomes 4, then cast to int.
        /// </summary>
        internal static FadeNumberEntry Of(string label, ConfigEntry<int> entry, int min, int max)
        {
            return new FadeNumberEntry(label, min, max, true,
                () => entry.Value, v => entry.Value = (int)Math.Round(v));
        }

        /// <summary>
        /// Float rows pass the value straight through with no rounding.
        /// </summary>
        internal static FadeNumberEntry Of(string label, ConfigEntry<float> entry, float min, float max)
        {
            return new FadeNumberEntry(label, min, max, false, () => entry.Value, v => entry.Value = v);
        }
    }

    /// <summary>
    /// One auto-fade rule: its title, a one-line note, the enable switch and fade-to percentage,
    /// plus its own number rows (if any).
    /// </summary>
    internal sealed class FadeRuleEntries
    {
        /// <summary>
        /// Title and Note are display text only; the enable switch and fade-to entry are the same
        /// objects BubbleFadeConfig watches, so editing them through a row triggers Rebuild.
        /// </summary>
        internal string Title { get; }
        internal string Note { get; }
        internal ConfigEntry<bool> On { get; }
        internal ConfigEntry<int> FadeTo { get; }
        internal IList<FadeNumberEntry> Numbers { get; }

        internal FadeRuleEntries(string title, string note, ConfigEntry<bool> on, ConfigEntry<int> fadeTo,
            params FadeNumberEntry[] numbers)
        {
            Title = title;
            Note = note;
            On = on;
            FadeTo = fadeTo;
            // Numbers is the params array itself, empty when no number rows are passed (as for
            // Interior or Night).
            Numbers = numbers;
        }
    }

    /// <summary>The mod-wide on/off and debug-log switches.</summary>
    internal static class ModSettings
    {
        /// <summary>
        /// Public static fields, null until Bind; On treats a null EnableAll as on, so code that
        /// runs before binding still sees the mod enabled.
        /// </summary>
        public static ConfigEntry<bool> EnableAll;
        public static ConfigEntry<bool> DebugLog;

        /// <summary>Whether the mod runs effects at all right now; missing entries read as on.</summary>
        public static bool On { get { return EnableAll == null || EnableAll.Value; } }

        /// <summary>
        /// A feature is on only while the mod is on and its own switch (when there is one) is on.
        /// </summary>
        public static bool FeatureOn(ConfigEntry<bool> ownEnable)
        {
            // Both switches must agree: with EnableAll off this is false whatever ownEnable says,
            // and a null ownEnable means the feature has no switch of its own and follows On
            // alone.
            return On && (ownEnable == null || ownEnable.Value);
        }

        /// <summary>
        /// Creates the entries, then applies the comma fix and drops removed keys from the file.
        /// </summary>
        public static bool Bind(ConfigFile c)
        {
            // The snapshot is taken before the two Bind calls so it reflects the config as it was
            // before this method added anything, and is then handed to ApplyCommaFix.
            string[] entriesBefore = ConfigTools.Capture(c);
            EnableAll = c.Bind("General", "EnableAll", true,
                "Switches the whole mod on / off while playing. Off: no effects from this mod; "
                + "things already built stay in the world.");
            DebugLog = c.Bind("DebugLog", "Enable", false,
                "Writes detailed lines about everything the mod does to the BepInEx log (for bug reports). "
                + "Leave off while playing normally.");
            // The comma fix and dropping removed keys run after the entries are bound, in this
            // order.
            ConfigTools.ApplyCommaFix(c, entriesBefore);
            ConfigTools.DropRemoved(c);
            // The master toggle is announced at Info level so it shows even with the debug log
            // off, unlike the Verbose lines elsewhere.
            EnableAll.SettingChanged += delegate(object s, EventArgs e)
            {
                ModLog.Info("Config: EnableAll = " + EnableAll.Value + (EnableAll.Value
                    ? ", the mod is on" : ", the mod is inert (no effects)"));
            };
            ModLog.Verbose("Config: bound (EnableAll " + EnableAll.Value + ", debug log " + DebugLog.Value + ")");
            // Self-check that both static entries were assigned.
            return EnableAll != null && DebugLog != null;
        }
    }
}
