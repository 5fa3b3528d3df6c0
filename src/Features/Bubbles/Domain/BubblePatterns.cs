/*
 * Maps each BubblePattern to its display label, shader id, density multiplier and colour, and
 * converts between patterns and labels. A pattern missing from the table falls back to the
 * GameDefault entry, and an unknown label falls back to GameDefault. Labels and FromLabel both
 * walk Enum.GetValues, which sorts by underlying value, so the label list follows that order.
 */
using System.Collections.Generic;

namespace ComfortMagicBubbles.Features.Bubbles.Domain
{
    /// <summary>
    /// A pattern's label, the shader that draws it (-1 for none of the mod's),
    /// its default density multiplier and its colour.
    /// </summary>
    internal readonly struct BubblePatternInfo
    {
        internal string Label { get; }

        /// <summary>
        /// -1 for GameDefault and Invisible, which draw with none of the mod's shaders.
        /// </summary>
        internal int ShaderId { get; }

        internal float Density { get; }

        internal BubbleRgb Colour { get; }

        internal BubblePatternInfo(string label, int shaderId, float density, BubbleRgb colour)
        {
            Label = label;
            ShaderId = shaderId;
            Density = density;
            Colour = colour;
        }
    }

    /// <summary>
    /// The pattern table: the game's own look first, then the mod's catalogue.
    /// </summary>
    internal static class BubblePatterns
    {
        /// <summary>
        /// Lies outside the ids the table uses, which are -1 and 0 through 6.
        /// </summary>
        internal const int GlassShaderId = 7;

        /// <summary>
        /// StardustBlue and StardustGold share shader 0 and differ only in density and colour, and
        /// ClearSky and Outline share a colour but not a shader.
        /// </summary>
        private static readonly Dictionary<BubblePattern, BubblePatternInfo> Table =
            new Dictionary<BubblePattern, BubblePatternInfo>
            {
                { BubblePattern.GameDefault, new BubblePatternInfo("Game's default", -1, 1f, BubbleRgb.White) },
                { BubblePattern.StardustBlue, new BubblePatternInfo("Stardust - blue", 0, 1f, new BubbleRgb(128, 191, 255)) },
                { BubblePattern.StardustGold, new BubblePatternInfo("Stardust - gold", 0, 0.6f, new BubbleRgb(255, 204, 128)) },
                { BubblePattern.StardustViolet, new BubblePatternInfo("Stardust - violet", 1, 2f, new BubbleRgb(204, 153, 255)) },
                {
                    BubblePattern.ClearSky,
                    new BubblePatternInfo("Stardust - clear sky", 2, 1f, new BubbleRgb(191, 230, 255))
                },
                { BubblePattern.Hex, new BubblePatternInfo("Hex", 3, 1f, new BubbleRgb(255, 128, 230)) },
                { BubblePattern.Comb, new BubblePatternInfo("Comb", 5, 1f, new BubbleRgb(255, 166, 64)) },
                {
                    BubblePattern.Cage,
                    new BubblePatternInfo("Cage", 4, 1f, new BubbleRgb(102, 255, 204))
                },
                {
                    BubblePattern.Outline,
                    new BubblePatternInfo("Outline only", 6, 1f, new BubbleRgb(191, 230, 255))
                },
                { BubblePattern.Invisible, new BubblePatternInfo("Invisible - no bubble", -1, 1f, BubbleRgb.White) }
            };

        /// <summary>
        /// Never throws for an enum value; any value missing from the table reads as the
        /// GameDefault entry.
        /// </summary>
        internal static BubblePatternInfo Info(BubblePattern pattern) =>
            Table.TryGetValue(pattern, out BubblePatternInfo info)
                ? info : Table[BubblePattern.GameDefault];

        internal static IList<string> Labels()
        {
            List<string> labels = new List<string>();
            // A value missing from the table would add the "Game's default" label again.
            foreach (BubblePattern pattern in System.Enum.GetValues(typeof(BubblePattern)))
            {
                labels.Add(Info(pattern).Label);
            }
            return labels;
        }

        internal static BubblePattern FromLabel(string label)
        {
            foreach (BubblePattern pattern in System.Enum.GetValues(typeof(BubblePattern)))
            {
                // Label comparison is ordinal and case-sensitive, and the first matching pattern
                // wins.
                if (Info(pattern).Label == label)
                {
                    return pattern;
                }
            }
            return BubblePattern.GameDefault;
        }
    }
}
