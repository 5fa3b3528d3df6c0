/*
 * Holds the values BubbleFadeRules reads, as settable properties that a config layer can write
 * into. The Min and Max constants give the ranges, but the setters themselves do not clamp.
 */
namespace ComfortMagicBubbles.Features.Bubbles.Domain
{
    /// <summary>
    /// Every knob the fade steps read, with their defaults and ranges. Every
    /// rule starts on, fading to 30%.
    /// </summary>
    internal sealed class BubbleFadeSettings
    {
        /// <summary>
        /// IsCrowd needs the player in a crowd area with at least this many bubbled characters
        /// nearby.
        /// </summary>
        internal const int DefaultCrowdCount = 3;
        internal const int MinCrowdCount = 2;
        internal const int MaxCrowdCount = 20;

        internal const float DefaultCrowdRadiusMetres = 20f;
        internal const float MinCrowdRadiusMetres = 5f;
        internal const float MaxCrowdRadiusMetres = 60f;

        /// <summary>
        /// With 3 m and a camera 1.5 m outside the bubble's surface, the step is 0.5, so a 30% rule
        /// gives opacity 1 - 0.5 × 0.7 = 0.65; at 0 m the rule acts only at or inside the surface.
        /// </summary>
        internal const float DefaultCameraStartMetres = 3f;
        internal const float MinCameraStartMetres = 0f;
        internal const float MaxCameraStartMetres = 10f;

        /// <summary>
        /// Step moves a dial by at most elapsed/blend, so with 0.5 s a 0.05 s frame moves it by
        /// 0.1; with 0 the dial jumps straight to its target.
        /// </summary>
        internal const float DefaultBlendSeconds = 0.5f;
        internal const float MinBlendSeconds = 0f;
        internal const float MaxBlendSeconds = 3f;

        internal bool Enabled { get; set; } = true;

        internal BubbleFadeRule Crowd { get; set; } = DefaultRule;

        internal int CrowdCount { get; set; } = DefaultCrowdCount;

        internal float CrowdRadiusMetres { get; set; } = DefaultCrowdRadiusMetres;

        internal BubbleFadeRule Interior { get; set; } = DefaultRule;

        internal BubbleFadeRule CameraClose { get; set; } = DefaultRule;

        internal float CameraStartMetres { get; set; } = DefaultCameraStartMetres;

        internal BubbleFadeRule Mounted { get; set; } = DefaultRule;

        internal BubbleFadeRule Aiming { get; set; } = DefaultRule;

        internal BubbleFadeRule Building { get; set; } = DefaultRule;

        internal BubbleFadeRule Night { get; set; } = DefaultRule;

        internal float BlendSeconds { get; set; } = DefaultBlendSeconds;

        private static readonly BubbleFadeRule DefaultRule =
            new BubbleFadeRule(true, BubbleFadeRule.DefaultFadeToPercent);
    }
}
