using System;
using BepInEx.Configuration;
using ComfortMagicBubbles.Configuration;
using ComfortMagicBubbles.Features.Bubbles.Domain;
using ComfortMagicBubbles.Integrations.Valheim;
using ComfortMagicBubbles.Presentation.Hub.Registration;
using ComfortMagicBubbles.Ui;
using KydlCore.Common;
using KydlCore.Core;

namespace ComfortMagicBubbles.Features.Bubbles.Infrastructure
{
    /// <summary>
    /// Decides whether a newly spawned Staff shield / Frost orbs / Goblin shield bubble is shown as its game self or
    /// re-styled to the colour and look configured for its kind.
    /// </summary>
    /// <remarks>
    /// The work - painting a bubble, the preview on its Settings page - lives elsewhere; this only
    /// binds the look settings, keeps the hub tab in step with the feature being switched on or off, and
    /// hands out the settings to whatever asks.
    /// </remarks>
    internal sealed class BubblesFeature : IFeature
    {
        internal const string FeatureId = "bubbles";

        private readonly ConfigFile _config;
        private readonly BubbleColorSettings _colors;
        private readonly BubbleLookSettings _looks = new BubbleLookSettings();
        private readonly BubbleFadeConfig _fade = new BubbleFadeConfig();

        /// <summary>The per-bubble, per-subject colours - preset, own colour and "use the game's colour".</summary>
        internal BubbleColorSettings Colors => _colors;

        /// <summary>The per-bubble look - opacity, distortion-free and the rest.</summary>
        internal BubbleLookSettings Looks => _looks;

        /// <summary>The feature, for the parts of the plugin that need to ask it directly.</summary>
        /// <remarks>Null until the feature has been constructed.</remarks>
        internal static BubblesFeature Instance { get; private set; }

        /// <summary>True while the feature's settings are bound and the bubbles are being styled; false after Stop().</summary>
        internal bool Running { get; private set; }

        internal BubblesFeature(ConfigFile config)
        {
            _config = config;
            _colors = new BubbleColorSettings(config);
            // The last feature constructed becomes Instance.
            Instance = this;
        }

        public string Id => FeatureId;

        public bool IsEnabled() => ModSettings.FeatureOn(null);

        public bool Start()
        {
            // The binds short-circuit, so a failed colour bind skips the look and fade binds.
            var bound = _colors.Bind() && _looks.Bind(_config) && _fade.Bind(_config);
            Running = bound;

            // The hub tab is added only when everything bound.
            var added = bound && HubTabs.AddBubblesTab(() => Presentation.Hub.ViewModels.BubblesPageModel.Build(this));

            if (bound)
            {
                // The handlers are subscribed only on success. Stop removes them unconditionally,
                // and in C# removing a handler that was never added does nothing.
                _config.SettingChanged += OnSettingChanged;
                _colors.Changed += Restyle;
            }

            // A bubble the game had already spawned is restyled to match: a feature whose
            // settings failed to bind must not leave a bubble styled.
            StyledBubble.RestyleAll();

            ModLog.State("bubbles feature", "stopped", Running ? "started" : "failed",
                $"settings bound {bound}, hub tab added {added}");
            return Running;
        }

        public bool Stop()
        {
            // Running is cleared before RestyleAll, so the repaint below restores the game look
            // and halts the auto-fade.
            Running = false;

            var removed = HubTabs.RemoveBubblesTab();
            _config.SettingChanged -= OnSettingChanged;
            _colors.Changed -= Restyle;
            StyledBubble.RestyleAll();

            ModLog.State(
                "bubbles feature", "started", "stopped",
                $"game bubbles are left as they are, hub tab removed {removed}");
            // Always true, because Running was just cleared.
            return !Running;
        }

        /// <summary>The look a bubble of this kind is shown with, from the Settings / Bubbles page.</summary>
        internal BubbleLook LookOf(BubbleKind kind) => _looks.Get(kind);

        /// <summary>The configured auto-fade settings, from the Settings / Bubbles page.</summary>
        internal BubbleFadeConfig Fade => _fade;

        /// <summary>The parsed fade settings.</summary>
        internal BubbleFadeSettings FadeSettings => _fade.Current;

        /// <summary>A change to the locally saved look restyles the bubbles on screen.</summary>
        private void OnSettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Only sections ending in " - Look" restyle the bubbles, compared ordinally and
            // case-sensitively. Colour changes arrive through _colors.Changed instead.
            if (!e.ChangedSetting.Definition.Section.EndsWith(" - Look", StringComparison.Ordinal))
            {
                return;
            }

            ModLog.Verbose($"BubblesFeature: look setting [{e.ChangedSetting.Definition.Section}] {e.ChangedSetting.Definition.Key} changed - restyling the bubbles on screen");
            Restyle();
        }

        /// <summary>See <see cref="StyledBubble.RestyleAll"/>.</summary>
        /// <remarks>
        /// A failure there must not unwind the code that reported the change, so it is caught and
        /// logged: the bubbles already on screen keep their previous look rather than the feature
        /// breaking over a styling hiccup.
        /// </remarks>
        private void Restyle()
        {
            try
            {
                StyledBubble.RestyleAll();
            }
            catch (Exception ex)
            {
                ModLog.Error(
                    $"BubblesFeature: restyling the bubbles on screen after a settings change failed - {ex.GetType().FullName}: {ex.Message}. Bubbles already on screen keep their previous look; new bubbles get the new settings. {ex.StackTrace}");
            }
        }

        /// <summary>The colour a bubble of this kind is shown in around this target.</summary>
        /// <remarks>Another player's entry is made first if it is not there yet.</remarks>
        internal BubbleColorChoice Choose(BubbleKind kind, BubbleTarget target, string playerName)
        {
            if (target == BubbleTarget.OtherPlayer)
            {
                // The other player's entry is made before Resolve, so Resolve finds it even for a
                // player not seen before.
                _colors.EnsurePlayer(kind, playerName);
            }

            var choice = _colors.Resolve(kind, target, playerName);

            ModLog.Decision(
                "bubble colour",
                choice.UseGameColor ? "game colour" : choice.Color.ToHex(),
                $"{kind}, target {target}, player '{playerName}'");

            return choice;
        }
    }
}
