namespace ComfortMagicBubbles.Features.Bubbles.Domain
{
    /// <summary>
    /// One automatic fade rule: on or off, and the percentage it scales the
    /// bubble to while it applies. 0 makes the bubble disappear by that rule;
    /// 100 keeps it whole.
    /// </summary>
    internal readonly struct BubbleFadeRule
    {
        internal const int MinPercent = 0;
        internal const int MaxPercent = 100;
        internal const int DefaultFadeToPercent = 30;

        internal bool On { get; }

        internal int FadeToPercent { get; }

        internal BubbleFadeRule(bool on, int fadeToPercent)
        {
            On = on;
            // Clamped to 0..100, so 150 is kept as 100 and -5 as 0.
            FadeToPercent = fadeToPercent < MinPercent ? MinPercent
                : fadeToPercent > MaxPercent ? MaxPercent : fadeToPercent;
        }

        /// <summary>
        /// The percentage as a 0..1 factor, so 30 gives 0.3.
        /// </summary>
        internal float FadeTo => FadeToPercent / (float)MaxPercent;

        /// <summary>
        /// A rule that is off or does not apply holds the bubble whole.
        /// </summary>
        internal float When(bool applies) => On && applies ? FadeTo : BubbleFade.Full;
    }
}
