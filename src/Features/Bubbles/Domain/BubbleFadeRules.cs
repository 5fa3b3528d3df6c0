using System;

namespace ComfortMagicBubbles.Features.Bubbles.Domain
{
    /// <summary>
    /// The automatic fade steps: each rule scales the bubble by its own
    /// percentage when it applies, the camera rule fades with the camera's
    /// closeness to the bubble's surface, and the fade is blended over the
    /// configured seconds.
    /// </summary>
    internal static class BubbleFadeRules
    {
        /// <summary>
        /// What these states would set the bubble to: the lowest applying
        /// opacity value, and the night rule's light.
        /// </summary>
        internal static BubbleFade Target(BubbleFadeSettings settings, BubbleFadeFacts facts)
        {
            // Starting at Full means a disabled set of rules gives the full look.
            float opacity = BubbleFade.Full;
            float light = BubbleFade.Full;
            if (settings.Enabled)
            {
                // The lowest applying value wins.
                opacity = Math.Min(opacity,
                    settings.Crowd.When(IsCrowd(settings, facts)));
                // Rules do not multiply: crowd at 30% and interior at 50% together give 30%.
                opacity = Math.Min(opacity,
                    settings.Interior.When(facts.Indoors));
                opacity = Math.Min(opacity, settings.Mounted.When(facts.Mounted));
                opacity = Math.Min(opacity, settings.Aiming.When(facts.Aiming));
                opacity = Math.Min(opacity, settings.Building.When(facts.Building));
                opacity = Math.Min(opacity, CameraClose(settings, facts));
                // Light comes from the night rule alone and takes no part in the minimum above.
                light = settings.Night.When(facts.Night);
            }
            return new BubbleFade(opacity, light);
        }

        /// <summary>Which rules are applying right now.</summary>
        internal static BubbleFadeCauses Causes(BubbleFadeSettings settings, BubbleFadeFacts facts)
        {
            BubbleFadeCauses causes = BubbleFadeCauses.None;
            if (settings.Enabled)
            {
                // These conditions mirror the ones in Target, so change both together.
                causes |= Flag(settings.Crowd.On && IsCrowd(settings, facts), BubbleFadeCauses.Crowd);
                causes |= Flag(settings.Interior.On && facts.Indoors, BubbleFadeCauses.Interior);
                // The camera rule counts whenever its value is below Full, which already covers
                // its On and radius checks.
                causes |= Flag(CameraClose(settings, facts) < BubbleFade.Full, BubbleFadeCauses.CameraClose);
                causes |= Flag(settings.Mounted.On && facts.Mounted, BubbleFadeCauses.Mounted);
                causes |= Flag(settings.Aiming.On && facts.Aiming, BubbleFadeCauses.Aiming);
                causes |= Flag(settings.Building.On && facts.Building, BubbleFadeCauses.Building);
                causes |= Flag(settings.Night.On && facts.Night, BubbleFadeCauses.Night);
            }
            return causes;
        }

        private static BubbleFadeCauses Flag(bool applies, BubbleFadeCauses cause) =>
            applies ? cause : BubbleFadeCauses.None;

        /// <summary>
        /// Inclusive: with CrowdCount 3, exactly three bubbled characters nearby is a crowd.
        /// </summary>
        internal static bool IsCrowd(BubbleFadeSettings settings, BubbleFadeFacts facts) =>
            facts.InCrowdArea && facts.BubbledCharactersNearby >= settings.CrowdCount;

        /// <summary>
        /// The closer the camera is to the bubble's surface, the more the bubble
        /// fades, reaching the rule's percentage at the surface and nothing at
        /// the set start distance.
        /// </summary>
        internal static float CameraClose(BubbleFadeSettings settings, BubbleFadeFacts facts)
        {
            float surfaceDistance = facts.CameraDistanceMetres - facts.BubbleRadiusMetres;
            float startMetres = settings.CameraStartMetres;
            // Step runs from 1 at or inside the surface to 0 at the start distance. A start of 0
            // or less gives 0, so there is no fade outside the surface.
            float step = surfaceDistance <= 0f ? BubbleFade.Full
                : startMetres <= 0f ? BubbleFade.Gone
                : BubbleFade.Clamp(BubbleFade.Full - surfaceDistance / startMetres);
            float fadeTo = settings.CameraClose.FadeTo;
            // Example: start 3 m, camera 1.5 m outside the surface, rule at 30%. Step is 0.5, and
            // the result is 1 - 0.5 × 0.7 = 0.65.
            return settings.CameraClose.On && facts.BubbleRadiusMetres > 0f
                ? BubbleFade.Full - (step * (BubbleFade.Full - fadeTo))
                : BubbleFade.Full;
        }

        /// <summary>
        /// One step of a linear blend that covers the whole range in the
        /// configured seconds.
        /// </summary>
        internal static float Step(float current, float target, float elapsedSeconds, float blendSeconds)
        {
            // The share of the whole 0..1 range allowed this frame. A blend of 0 jumps straight to
            // the target, and negative elapsed time moves nothing. With 0.5 s and a 0.1 s frame,
            // each frame moves 0.2.
            float maxStep = blendSeconds <= 0f ? BubbleFade.Full
                : Math.Max(0f, elapsedSeconds) / blendSeconds;
            float difference = target - current;
            // Snapping when within one step keeps the value from overshooting the target.
            return Math.Abs(difference) <= maxStep ? target : current + (Math.Sign(difference) * maxStep);
        }

        internal static BubbleFade Step(BubbleFade current, BubbleFade target,
            float elapsedSeconds, float blendSeconds) =>
            new BubbleFade(
                Step(current.Opacity, target.Opacity, elapsedSeconds, blendSeconds),
                Step(current.Light, target.Light, elapsedSeconds, blendSeconds));
    }
}
