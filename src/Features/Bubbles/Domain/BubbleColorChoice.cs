namespace ComfortMagicBubbles.Features.Bubbles.Domain
{
    /// <summary>
    /// One row of a colour table: use the game's own shader colour, or use a
    /// colour.
    /// </summary>
    internal readonly struct BubbleColorChoice
    {
        internal bool UseGameColor { get; }
        internal BubbleRgb Color { get; }

        internal BubbleColorChoice(bool useGameColor, BubbleRgb color)
        {
            UseGameColor = useGameColor;
            Color = color;
        }

        /// <summary>
        /// default(BubbleColorChoice) differs from this: it has UseGameColor false and a black
        /// colour.
        /// </summary>
        internal static BubbleColorChoice GameDefault => new BubbleColorChoice(true, BubbleRgb.White);
    }
}
