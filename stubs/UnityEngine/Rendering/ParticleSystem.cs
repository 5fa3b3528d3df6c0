// Stand-in for the Unity engine (UnityEngine): particle systems and their start colour.
namespace UnityEngine
{
    public enum ParticleSystemGradientMode { Color, TwoColors }

    public class ParticleSystem : Component
    {
        private MinMaxGradient _startColor = new MinMaxGradient(Color.white);

        /// <summary>A handle: its setters write to this system.</summary>
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public MinMaxGradient startColor { get => _system._startColor; set => _system._startColor = value; }
        }

        /// <summary>A colour setting: one colour, or a range between two.</summary>
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin;
            public Color colorMax;

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }

            /// <summary>The colour at t (0..1): t of the way from the lower to the upper colour, or the one colour.</summary>
            public Color Evaluate(float t) => mode == ParticleSystemGradientMode.TwoColors ? Color.Lerp(colorMin, colorMax, t) : colorMax;
        }
    }
}
