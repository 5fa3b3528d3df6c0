/*
 * Reads the feature's config entries into page objects for the Bubbles tab and keeps no state
 * between calls. Build walks the bubble kinds and, for each, gathers its colour rows and its
 * pattern page. AutoFade then gathers the fade rules. Each page holds the values read at build
 * time plus lambdas that close over the entry objects fetched here, so config changes made
 * elsewhere only show after Build runs again.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using ComfortMagicBubbles.Configuration;
using ComfortMagicBubbles.Features.Bubbles.Domain;
using ComfortMagicBubbles.Features.Bubbles.Infrastructure;
using ComfortMagicBubbles.Ui;

namespace ComfortMagicBubbles.Presentation.Hub.ViewModels;

/// <summary>
/// The Bubbles tab's model: assembles one BubbleKindPage per bubble kind, each with opacity, distortion,
/// reflection, pattern and per-colour rows straight from the feature's looks and colours, plus the
/// auto fade page. Every setter writes straight to its config entry.
/// </summary>
internal static class BubblesPageModel
{
    internal static BubblesPage Build(BubblesFeature feature)
    {
        List<BubbleKindPage> kinds = new();
        // Kinds appear in the order Enum.GetValues returns them; a skipped kind leaves no gap or
        // placeholder.
        foreach (BubbleKind kind in Enum.GetValues(typeof(BubbleKind)))
        {
            ConfigEntry<int> opacity = feature.Looks.OpacityEntry(kind);
            ConfigEntry<bool> distortionFree = feature.Looks.DistortionFreeEntry(kind);
            ConfigEntry<int> reflection = feature.Looks.ReflectionEntry(kind);
            // A kind missing any of these three entries gets no page at all, so its colour rows
            // and pattern are never read.
            if (opacity == null || distortionFree == null || reflection == null)
            {
                continue;
            }

            List<BubbleRowPage> rows = new();
            foreach (KeyValuePair<string, BubbleRowEntries> row in feature.Colors.RowsOf(kind))
            {
                // The setters below capture this row's own entries object, so toggling or editing
                // one row never writes another row's config.
                BubbleRowEntries entries = row.Value;
                rows.Add(new BubbleRowPage(row.Key,
                    entries.UseGame.Value,
                    entries.Hex,
                    value => entries.UseGame.Value = value,
                    hex => entries.SetHex(hex)));
            }

            kinds.Add(new BubbleKindPage(BubbleLabels.Kind(kind),
                opacity.Value,
                distortionFree.Value,
                value => opacity.Value = value,
                value => distortionFree.Value = value,
                rows,
                reflection.Value,
                value => reflection.Value = value,
                Pattern(feature, kind)));
        }

        // AutoFade may return null, and the page is built with that null rather than dropped.
        return new BubblesPage(kinds, AutoFade(feature.Fade));
    }

    /// <summary>The pattern page, or null when an entry is missing or the pattern shader is not available.</summary>
    private static PatternPage Pattern(BubblesFeature feature, BubbleKind kind)
    {
        ConfigEntry<BubblePattern> pattern = feature.Looks.PatternEntry(kind);
        ConfigEntry<int> strength = feature.Looks.StrengthEntry(kind);
        ConfigEntry<int> speed = feature.Looks.SpeedEntry(kind);
        ConfigEntry<int> density = feature.Looks.DensityEntry(kind);
        // Any single missing entry, or an unavailable pattern shader, gives a null pattern; the
        // kind page is still built around it.
        if (pattern == null || strength == null || speed == null || density == null
            || !Integrations.Unity.PatternShader.Available)
        {
            return null;
        }

        // The current pattern is shown by its label, and the setter maps a chosen label back
        // through FromLabel, so labels must round-trip through BubblePatterns.
        return new PatternPage(BubblePatterns.Labels(),
            BubblePatterns.Info(pattern.Value).Label,
            strength.Value,
            speed.Value,
            density.Value,
            label => pattern.Value = BubblePatterns.FromLabel(label),
            value => strength.Value = value,
            value => speed.Value = value,
            value => density.Value = value);
    }

    private static AutoFadePage AutoFade(BubbleFadeConfig fade)
    {
        ConfigEntry<bool> enable = fade.EnableEntry;
        if (enable == null)
        {
            // Without the enable entry there is no fade page, and the rules are not examined.
            return null;
        }

        List<FadeRulePage> rules = new();
        foreach (FadeRuleEntries rule in fade.Rules)
        {
            ConfigEntry<bool> on = rule.On;
            ConfigEntry<int> fadeTo = rule.FadeTo;
            List<FadeNumberPage> numbers = new();
            foreach (FadeNumberEntry number in rule.Numbers)
            {
                // Number returns null for a missing entry, and that null is added to the list as
                // is.
                numbers.Add(Number(number));
            }

            rules.Add(new FadeRulePage(rule.Title, rule.Note,
                on.Value, fadeTo.Value,
                value => on.Value = value,
                value => fadeTo.Value = value,
                numbers));
        }

        // The blend row goes through Number too, so a missing BlendEntry leaves a null number here
        // while the rest of the page is still built.
        return new AutoFadePage(enable.Value, value => enable.Value = value, Number(fade.BlendEntry), rules);
    }

    /// <summary>The config-free page shape of one number config row, or null when there is no entry.</summary>
    private static FadeNumberPage Number(FadeNumberEntry entry) =>
        entry == null
            ? null
            : new FadeNumberPage(entry.Label, entry.Min, entry.Max, entry.WholeNumbers, entry.Get(), entry.Set);
}
