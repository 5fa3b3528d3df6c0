using System;

namespace ComfortMagicBubbles.Features.Bubbles.Domain
{
    /// <summary>
    /// The chosen look of one effect: how opaque its bubble is, whether it is
    /// free of distortion, its reflection, its pattern and the current
    /// automatic fade.
    /// </summary>
    internal readonly struct BubbleLook
    {
        internal const int MinOpacity = 0;
        internal const int MaxOpacity = 100;
        internal const int MinReflection = 0;
        internal const int MaxReflection = 100;

        internal int OpacityPercent { get; }

        internal bool DistortionFree { get; }

        internal int ReflectionPercent { get; }

        internal BubbleFade Fade { get; }

        internal BubblePatternSettings Pattern { get; }

        private BubbleLook(int opacityPercent, bool distortionFree,
            int reflectionPercent, BubbleFade fade, BubblePatternSettings pattern = default)
        {
            Pattern = pattern;
            // Both percentages are clamped to 0..100, so an opacity of 120 is kept as 100.
            ReflectionPercent = Math.Max(MinReflection, Math.Min(MaxReflection, reflectionPercent));
            OpacityPercent = Math.Max(MinOpacity, Math.Min(MaxOpacity, opacityPercent));
            DistortionFree = distortionFree;
            Fade = fade;
        }

        /// <summary>The configured look, at the full-look fade.</summary>
        internal BubbleLook(int opacityPercent, bool distortionFree, int reflectionPercent,
            BubblePatternSettings pattern)
            : this(opacityPercent, distortionFree, reflectionPercent, BubbleFade.None, pattern)
        {
        }

        /// <summary>
        /// The pattern here is default(BubblePatternSettings), whose percentages are 0, not
        /// BubblePatternSettings.Game. The fade is the full look.
        /// </summary>
        internal static BubbleLook Game => new BubbleLook(MaxOpacity, false, MaxReflection, default);

        internal BubbleLook WithFade(BubbleFade fade) =>
            new BubbleLook(OpacityPercent, DistortionFree, ReflectionPercent, fade, Pattern);

        /// <summary>
        /// Keeps fade and pattern. Opacity 0 alone brings ScaleAlpha and ScaleIntensity to 0.
        /// </summary>
        internal BubbleLook Hidden() =>
            new BubbleLook(MinOpacity, DistortionFree, ReflectionPercent, Fade, Pattern);

        /// <summary>
        /// Alpha scaled by the opacity setting and the fade's opacity.
        /// </summary>
        internal float ScaleAlpha(float originalAlpha) =>
            originalAlpha * OpacityPercent / MaxOpacity * Fade.Opacity;

        /// <summary>
        /// Whether the clear-glass shader should be used: the Game pattern with a
        /// reflection setting below the game's.
        /// </summary>
        internal bool UsesClearGlass => Pattern.IsGame && ReflectionPercent < MaxReflection;

        /// <summary>
        /// True only at full opacity with no opacity fade applying.
        /// </summary>
        internal bool IsGameOpacity => OpacityPercent == MaxOpacity && Fade.Opacity >= BubbleFade.Full;

        /// <summary>The light path: opacity setting, opacity fade, and the
        /// fade's light scale together.</summary>
        internal float ScaleIntensity(float gameIntensity) =>
            gameIntensity * OpacityPercent / MaxOpacity * Fade.Opacity * Fade.Light;
    }
}
