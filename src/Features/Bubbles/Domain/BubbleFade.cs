using System;
using System.Runtime.CompilerServices;

namespace ComfortMagicBubbles.Features.Bubbles.Domain
{
    /// <summary>
    /// How much a bubble is scaled away at present. 1 is the full look, 0 is
    /// gone. Two dials: Opacity scales alpha, Light scales the light. Being
    /// scaled away is stored as the fractions lost, so the full look is the
    /// plain default of the type.
    /// </summary>
    internal readonly struct BubbleFade : IEquatable<BubbleFade>
    {
        /// <summary>
        /// Equal to default(BubbleFade), since both losses are zero.
        /// </summary>
        internal static readonly BubbleFade None = new BubbleFade(Full, Full);
        internal const float Full = 1f;
        internal const float Gone = 0f;

        private readonly float _opacityLoss;
        private readonly float _lightLoss;

        /// <summary>
        /// Inputs are clamped to 0..1, so 1.4 is stored as full and -0.2 as gone.
        /// </summary>
        internal BubbleFade(float opacity, float light)
        {
            _opacityLoss = Full - Clamp(opacity);
            _lightLoss = Full - Clamp(light);
        }

        internal float Opacity => Full - _opacityLoss;

        internal float Light => Full - _lightLoss;

        /// <summary>
        /// CompareTo rather than == so that two NaN losses compare equal.
        /// </summary>
        public bool Equals(BubbleFade other) =>
            _opacityLoss.CompareTo(other._opacityLoss) == 0 &&
            _lightLoss.CompareTo(other._lightLoss) == 0;

        public override bool Equals(object obj) => obj is BubbleFade fade && Equals(fade);

        public override int GetHashCode() =>
            (_opacityLoss.GetHashCode() * 397) ^ _lightLoss.GetHashCode();

        public override string ToString() =>
            FormattableString.Invariant($"opacity x{Opacity:0.00}, light x{Light:0.00}");

        /// <summary>
        /// NaN passes through, as both comparisons are false for it.
        /// </summary>
        internal static float Clamp(float factor) => factor < Gone ? Gone : factor > Full ? Full : factor;
    }
}
