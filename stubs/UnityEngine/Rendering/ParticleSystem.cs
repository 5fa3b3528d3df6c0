// Stand-in for the Unity engine (UnityEngine): particle systems, their start colour and gradients.
using System;

namespace UnityEngine
{
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>Colour and alpha keys blended linearly; a new gradient is opaque white.</summary>
    public class Gradient
    {
        private GradientColorKey[] _colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] _alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys => (GradientColorKey[])_colors.Clone();
        public GradientAlphaKey[] alphaKeys => (GradientAlphaKey[])_alphas.Clone();

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            _colors = (GradientColorKey[])colorKeys.Clone();
            _alphas = (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(_colors, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(_alphas, (a, b) => a.time.CompareTo(b.time));
        }

        public Color Evaluate(float time)
        {
            (int i, int j, float f) = Segment(Array.ConvertAll(_colors, k => k.time), time);
            Color c = Color.Lerp(_colors[i].color, _colors[j].color, f);
            (i, j, f) = Segment(Array.ConvertAll(_alphas, k => k.time), time);
            c.a = Mathf.Lerp(_alphas[i].alpha, _alphas[j].alpha, f);
            return c;
        }

        /// <summary>The keys on either side of t and how far t lies between them.</summary>
        private static (int, int, float) Segment(float[] times, float t)
        {
            for (int j = 1; j < times.Length; j++)
            {
                if (t < times[j]) return (j - 1, j, (t - times[j - 1]) / (times[j] - times[j - 1]));
            }
            return (times.Length - 1, times.Length - 1, 0f);
        }
    }

    public class ParticleSystem : Component
    {
        private MinMaxGradient _startColor = new MinMaxGradient(Color.white);
        private bool _playing;

        /// <summary>A handle: its setters write to this system.</summary>
        public MainModule main => new MainModule(this);
        public bool isPlaying => _playing;
        public void Play() => _playing = true;
        public void Stop() => _playing = false;

        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public MinMaxGradient startColor { get => _system._startColor; set => _system._startColor = value; }
        }

        /// <summary>A colour setting in one of several modes.</summary>
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin;
            public Color colorMax;
            public Gradient gradientMin;
            public Gradient gradientMax;

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }

            /// <summary>The single colour (the range's upper end).</summary>
            public Color color { get => colorMax; set => colorMax = value; }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }

            /// <summary>The colour at t (0..1): along the gradient(s), or t of the way from the lower to the upper colour.</summary>
            public Color Evaluate(float t)
            {
                switch (mode)
                {
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(colorMin, colorMax, t);
                    case ParticleSystemGradientMode.Gradient:
                    case ParticleSystemGradientMode.RandomColor: return gradientMax.Evaluate(t);
                    case ParticleSystemGradientMode.TwoGradients: return Color.Lerp(gradientMin.Evaluate(t), gradientMax.Evaluate(t), t);
                    default: return colorMax;
                }
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
