/*
 * A pattern choice with strength, speed and density percentages, each clamped in the constructor.
 * A default instance skips the constructor and holds 0 for every percentage, whereas Game holds
 * 100 for each.
 */
using System;

namespace ComfortMagicBubbles.Features.Bubbles.Domain
{
    /// <summary>
    /// A pattern choice and its three adjustments - strength, speed and
    /// density - all percentages of the pattern's own look. 100 keeps a
    /// pattern's own values.
    /// </summary>
    internal readonly struct BubblePatternSettings
    {
        internal const int MinStrength = 0;
        internal const int MaxStrength = 200;
        internal const int MinSpeed = 0;
        internal const int MaxSpeed = 400;
        /// <summary>
        /// Density is the only percentage with a floor above zero: 10 becomes 25, and 500 becomes
        /// 400.
        /// </summary>
        internal const int MinDensity = 25;
        internal const int MaxDensity = 400;
        internal const int Authored = 100;

        internal BubblePattern Pattern { get; }

        internal int StrengthPercent { get; }

        internal int SpeedPercent { get; }

        internal int DensityPercent { get; }

        internal BubblePatternSettings(BubblePattern pattern, int strengthPercent,
            int speedPercent, int densityPercent)
        {
            Pattern = pattern;
            StrengthPercent = Math.Max(MinStrength, Math.Min(MaxStrength, strengthPercent));
            SpeedPercent = Math.Max(MinSpeed, Math.Min(MaxSpeed, speedPercent));
            DensityPercent = Math.Max(MinDensity, Math.Min(MaxDensity, densityPercent));
        }

        internal static BubblePatternSettings Game =>
            new BubblePatternSettings(BubblePattern.GameDefault, Authored, Authored, Authored);

        /// <summary>
        /// Compares only the pattern, so GameDefault with altered percentages still counts as the
        /// game look.
        /// </summary>
        internal bool IsGame => Pattern == BubblePattern.GameDefault;

        internal bool IsInvisible => Pattern == BubblePattern.Invisible;
    }
}
