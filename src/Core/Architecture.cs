/*
 * Holds a version number and an identifying tag string.
 */
namespace ComfortMagicBubbles.Core
{
    internal static class Architecture
    {
        internal const int Version = 1;
        internal static readonly string Tag = "ComfortMagicBubbles-FENSARO-SPEC-V1";
    }
}
