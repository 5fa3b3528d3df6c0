/*
 * An 8-bit RGB colour, clamped per channel, that is parsed from and written as a six-digit hex
 * code.
 */
using System;
using System.Globalization;

namespace ComfortMagicBubbles.Features.Bubbles.Domain
{
    /// <summary>
    /// A bubble colour as whole 8-bit channels, written as a six-digit HTML code.
    /// </summary>
    internal readonly struct BubbleRgb : IEquatable<BubbleRgb>
    {
        internal const int Min = 0;
        internal const int Max = 255;
        private const int HexDigits = 6;

        internal static readonly BubbleRgb White = new BubbleRgb(Max, Max, Max);

        internal int R { get; }

        internal int G { get; }

        internal int B { get; }

        internal BubbleRgb(int r, int g, int b)
        {
            R = Clamp(r);
            G = Clamp(g);
            B = Clamp(b);
        }

        /// <summary>
        /// Trims whitespace, then every leading '#', and needs exactly six hex digits: "#80BFFF"
        /// gives 128, 191, 255. On null or bad text it returns false and leaves the colour at
        /// White.
        /// </summary>
        internal static bool TryParseHex(string text, out BubbleRgb color)
        {
            color = White;
            string trimmed = text?.Trim().TrimStart('#');
            int packed = 0;
            bool ok = trimmed != null && trimmed.Length == HexDigits &&
                int.TryParse(trimmed, NumberStyles.AllowHexSpecifier,
                    CultureInfo.InvariantCulture, out packed);
            if (ok)
            {
                color = new BubbleRgb((packed >> 16) & 0xFF, (packed >> 8) & 0xFF, packed & 0xFF);
            }
            return ok;
        }

        /// <summary>
        /// Writes uppercase digits after a single '#', which TryParseHex reads back to the same
        /// channels.
        /// </summary>
        internal string ToHex() => string.Format("#{0:X2}{1:X2}{2:X2}", R, G, B);

        public bool Equals(BubbleRgb other) => R == other.R && G == other.G && B == other.B;

        public override bool Equals(object obj) => obj is BubbleRgb rgb && Equals(rgb);

        /// <summary>
        /// Packs the three clamped channels into 24 bits, so distinct colours get distinct hashes.
        /// </summary>
        public override int GetHashCode() => (R << 16) | (G << 8) | B;

        public override string ToString() => ToHex();

        private static int Clamp(int value) => value < Min ? Min : value > Max ? Max : value;
    }
}
