using System.Collections.Generic;

namespace ComfortMagicBubbles.Ui
{
    // The Bubbles tab, in one place. Each bubble kind has its surface numbers
    // and a list of element rows, each with a label, a game-default flag and a
    // colour that works with the game-default flag off.

    internal sealed class BubbleRowPage
    {
        internal string Label { get; }
        // Game default.
        internal bool UseGame { get; }
        // Colour as "#RRGGBB".
        internal string Hex { get; }
        internal System.Action<bool> OnUseGame { get; }
        // Applies a new colour as "#RRGGBB".
        internal System.Action<string> OnHex { get; }
        internal BubbleRowPage(string label, bool useGame, string hex,
            System.Action<bool> onUseGame, System.Action<string> onHex)
        {
            Label = label; UseGame = useGame; Hex = hex;
            // Null callbacks become no-ops in every constructor of this file, so the view can call
            // them without a null check.
            OnUseGame = onUseGame ?? (v => { }); OnHex = onHex ?? (v => { });
        }
    }

    /// <summary>
    /// One entry of the kind dropdown. The view gives Opacity and Reflection a 0-100 slider and
    /// rounds it to a whole number before the callbacks run.
    /// </summary>
    internal sealed class BubbleKindPage
    {
        internal string Title { get; }
        internal int Opacity { get; }
        internal bool DistortionFree { get; }
        // 0-100 % of ordinary (mirror-like) reflection.
        internal int Reflection { get; }
        internal System.Action<int> OnOpacity { get; }
        internal System.Action<bool> OnDistortionFree { get; }
        internal System.Action<int> OnReflection { get; }
        internal IList<BubbleRowPage> Rows { get; }
        // A pattern drawn in the bubble; null hides the block.
        internal PatternPage Pattern { get; }
        /// <summary>
        /// Reflection defaults to 100, full ordinary reflection, so a caller that leaves it out
        /// shows the slider at its top.
        /// </summary>
        internal BubbleKindPage(string title, int opacity, bool distortionFree,
            System.Action<int> onOpacity, System.Action<bool> onDistortionFree,
            IList<BubbleRowPage> rows, int reflection = 100,
            System.Action<int> onReflection = null, PatternPage pattern = null)
        {
            Title = title; Opacity = opacity; DistortionFree = distortionFree;
            Reflection = reflection;
            OnReflection = onReflection ?? (v => { });
            OnOpacity = onOpacity ?? (v => { });
            OnDistortionFree = onDistortionFree ?? (v => { });
            // With no rows, the colour block shows only its heading and note.
            Rows = rows ?? new List<BubbleRowPage>();
            // Kept null when not given. The view then leaves the pattern block out.
            Pattern = pattern;
        }
    }

    // One pattern setting block: which pattern draws (the first choice hides
    // the sliders), and its strength, speed and density, as % of normal.
    internal sealed class PatternPage
    {
        internal IList<string> Choices { get; }
        internal string Chosen { get; }
        internal int Strength { get; }
        internal int Speed { get; }
        internal int Density { get; }
        internal System.Action<string> OnChosen { get; }
        internal System.Action<int> OnStrength { get; }
        internal System.Action<int> OnSpeed { get; }
        internal System.Action<int> OnDensity { get; }
        /// <summary>
        /// The view ranges are Strength 0-200, Speed 0-400 and Density 25-400, so 100 is normal in
        /// each. Chosen is compared with Choices[0] by plain string equality to decide whether the
        /// sliders are hidden.
        /// </summary>
        internal PatternPage(IList<string> choices, string chosen, int strength,
            int speed, int density, System.Action<string> onChosen,
            System.Action<int> onStrength, System.Action<int> onSpeed,
            System.Action<int> onDensity)
        {
            Choices = choices ?? new List<string>();
            Chosen = chosen;
            Strength = strength; Speed = speed; Density = density;
            OnChosen = onChosen ?? (v => { });
            OnStrength = onStrength ?? (v => { });
            OnSpeed = onSpeed ?? (v => { });
            OnDensity = onDensity ?? (v => { });
        }
    }

    // One numeric setting of a distance rule.
    internal sealed class FadeNumberPage
    {
        internal string Label { get; }
        internal float Min { get; }
        internal float Max { get; }
        internal bool WholeNumbers { get; }
        internal float Value { get; }
        internal System.Action<float> OnValue { get; }
        /// <summary>
        /// WholeNumbers only picks the slider's display format, "0" or "0.0". The view passes the
        /// slider value to OnValue unrounded, anywhere from Min to Max.
        /// </summary>
        internal FadeNumberPage(string label, float min, float max, bool wholeNumbers,
            float value, System.Action<float> onValue)
        {
            Label = label; Min = min; Max = max; WholeNumbers = wholeNumbers;
            Value = value;
            OnValue = onValue ?? (v => { });
        }
    }

    // One distance rule: its own Enabled toggle, its title, a note and its
    // numbers.
    internal sealed class FadeRulePage
    {
        internal string Title { get; }
        internal string Note { get; }
        internal bool On { get; }
        // 0-100 % of the chosen look that is left; the rest is transparency.
        internal int FadeToPercent { get; }
        internal System.Action<bool> OnOn { get; }
        // Called when 'Fade to' moves.
        internal System.Action<int> OnFadeTo { get; }
        internal IList<FadeNumberPage> Numbers { get; }
        /// <summary>
        /// A null or empty note shows no note line. For example, FadeToPercent 40 leaves 40 % of
        /// the look; 100 means no fade and 0 means invisible.
        /// </summary>
        internal FadeRulePage(string title, string note, bool on, int fadeToPercent,
            System.Action<bool> onOn, System.Action<int> onFadeTo, IList<FadeNumberPage> numbers)
        {
            Title = title; Note = note; On = on; FadeToPercent = fadeToPercent;
            OnOn = onOn ?? (v => { });
            OnFadeTo = onFadeTo ?? (v => { });
            Numbers = numbers ?? new List<FadeNumberPage>();
        }
    }

    internal sealed class AutoFadePage
    {
        // The whole auto-fade feature is off when this is false.
        internal bool Enabled { get; }
        internal System.Action<bool> OnEnabled { get; }
        /// <summary>
        /// May be null; then no blend slider is shown.
        /// </summary>
        internal FadeNumberPage Blend { get; }
        /// <summary>
        /// Each rule's own toggle is shown and written whatever Enabled holds.
        /// </summary>
        internal IList<FadeRulePage> Rules { get; }
        internal AutoFadePage(bool enabled, System.Action<bool> onEnabled,
            FadeNumberPage blend, IList<FadeRulePage> rules)
        {
            Enabled = enabled;
            OnEnabled = onEnabled ?? (v => { });
            Blend = blend;
            Rules = rules ?? new List<FadeRulePage>();
        }
    }

    internal sealed class BubblesPage
    {
        internal IList<BubbleKindPage> Kinds { get; }
        // Where the bubble dims by itself; null while that block is not used.
        internal AutoFadePage AutoFade { get; }
        /// <summary>
        /// With autoFade left null, the tab has no auto-fade block at all.
        /// </summary>
        internal BubblesPage(IList<BubbleKindPage> kinds, AutoFadePage autoFade = null)
        {
            // With no kinds, the view shows only a "No bubble kinds." note.
            Kinds = kinds ?? new List<BubbleKindPage>();
            AutoFade = autoFade;
        }
    }
}
