/*
 * Builds the Bubbles tab from a BubblesPage: a kind dropdown whose choice refills one shared
 * content panel with that kind's look sliders, optional pattern block and colour rows, followed by
 * an optional auto-fade block. Controls read the page's stored values and report changes through
 * the page's callbacks; percentage sliders round to whole numbers before calling them. Each colour
 * row keeps its own saved colour, pending pick and game-default flag in closure variables, so its
 * swatch, toggle and picker stay in step without reading the page again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using KydlCore.Ui;

namespace ComfortMagicBubbles.Ui
{
    internal static class BubblesTabView
    {
        // One dropdown for the kind, its panel below. Each row: a label,
        // "Default colour" and a colour swatch that opens a picker; the
        // picker's own "Apply" saves the colour and turns "Default colour"
        // off for that row, so the pair behaves as one setting.
        internal static VisualElement Build(System.Func<string, string> text, BubblesPage page)
        {
            var root = new VisualElement();
            // With no kinds there is nothing to index, so a note replaces the dropdown and the
            // early return keeps titles[0] and Kinds[0] below from being reached.
            if (page.Kinds.Count == 0) { root.Add(UiControls.Note("No bubble kinds.")); return root; }
            var titles = new List<string>();
            foreach (var kind in page.Kinds) titles.Add(kind.Title);
            var content = new VisualElement();
            root.Add(UiControls.Heading("Bubble"));
            root.Add(UiControls.Dropdown(titles, titles[0], t => t,
                chosen => Fill(content, page.Kinds[System.Math.Max(0, titles.IndexOf(chosen))])));
            root.Add(content);
            // The dropdown starts on titles[0], so the panel is filled once here to match it
            // before any choice is made.
            Fill(content, page.Kinds[0]);
            if (page.AutoFade != null) root.Add(AutoFade(page.AutoFade));
            UiLog.Verbose("BubblesTabView: built, " + page.Kinds.Count + " kind(s), auto-fade block " + (page.AutoFade != null));
            return root;
        }

        // The "Auto-fade" block: one feature switch, then one sub-block per
        // distance rule, each with its own Enabled toggle.
        private static VisualElement AutoFade(AutoFadePage fade)
        {
            var box = new VisualElement();
            box.Add(UiControls.Heading("Auto-fade"));
            box.Add(UiControls.Note(
                "Bubbles dim by themselves where they block the view. When several rules apply, the strongest fade wins. 'Fade to' = how much of the normal look is left (100 = not at all, 0 = invisible)."));
            box.Add(UiControls.Toggle("Auto-fade on", fade.Enabled, fade.OnEnabled));
            if (fade.Blend != null) box.Add(Number(fade.Blend));
            foreach (var rule in fade.Rules)
            {
                box.Add(UiControls.Heading(rule.Title));
                if (!string.IsNullOrEmpty(rule.Note)) box.Add(UiControls.Note(rule.Note));
                box.Add(UiControls.Toggle("Enabled", rule.On, rule.OnOn));
                // The slider value is rounded to a whole percent before it reaches the rule, e.g.
                // 42.6 becomes 43; Math.Round rounds halves to even, so 42.5 gives 42.
                box.Add(UiControls.Row("Fade to (%)", UiControls.Slider(0f, 100f, rule.FadeToPercent,
                    "0", v => rule.OnFadeTo((int)System.Math.Round(v)))));
                foreach (var n in rule.Numbers) box.Add(Number(n));
            }
            return box;
        }

        /// <summary>
        /// Whole-number settings show no decimals and others one, but OnValue receives the slider's
        /// raw float either way, unrounded.
        /// </summary>
        private static VisualElement Number(FadeNumberPage number)
            => UiControls.Row(number.Label, UiControls.Slider(number.Min, number.Max,
                number.Value, number.WholeNumbers ? "0" : "0.0", number.OnValue));

        private static void Fill(VisualElement content, BubbleKindPage kind)
        {
            // Clearing drops the previous kind's controls so only one kind's panel exists at a
            // time; each refill reads the values stored in the BubbleKindPage.
            content.Clear();
            content.Add(UiControls.Heading("Look - " + kind.Title));
            content.Add(UiControls.Note("The same for every bubble of this weapon, whoever wears it, and for every colour below."));
            content.Add(UiControls.Row("Opacity (%)", UiControls.Slider(0f, 100f, kind.Opacity,
                "0", v => kind.OnOpacity((int)System.Math.Round(v)))));
            content.Add(UiControls.Toggle("Distortion-free (no bending of the view)", kind.DistortionFree, kind.OnDistortionFree));
            content.Add(UiControls.Row("Reflection (%)", UiControls.Slider(0f, 100f, kind.Reflection,
                "0", v => kind.OnReflection((int)System.Math.Round(v)))));
            if (kind.Pattern != null) AddPattern(content, kind);
            content.Add(UiControls.Heading("Colour - " + kind.Title));
            content.Add(UiControls.Note("An extra on top of the look. 'Default color' ON keeps the game's own colour for that target. 'Pick colour', then Apply: the colour is saved and 'Default color' is turned off, so it is used. The small square shows the saved colour (faded while 'Default color' is on)."));
            foreach (var row in kind.Rows) content.Add(Row(row));
        }

        // The pattern block of one bubble kind: its choice above its settings.
        // The sliders, as % of normal, are hidden while the first choice is
        // chosen. Everything applies live.
        private static void AddPattern(VisualElement content, BubbleKindPage kind)
        {
            var p = kind.Pattern;
            content.Add(UiControls.Heading("Pattern - " + kind.Title));
            content.Add(UiControls.Note("Draws a pattern on the bubble. It uses the colour you pick below (or its own colour while 'Default color' is on), the opacity, reflection and distortion settings above."));
            var sliders = new VisualElement();
            sliders.Add(UiControls.Row("Strength (%)", UiControls.Slider(0f, 200f, p.Strength,
                "0", v => p.OnStrength((int)System.Math.Round(v)))));
            sliders.Add(UiControls.Row("Speed (%)", UiControls.Slider(0f, 400f, p.Speed,
                "0", v => p.OnSpeed((int)System.Math.Round(v)))));
            sliders.Add(UiControls.Row("Density (%)", UiControls.Slider(25f, 400f, p.Density,
                "0", v => p.OnDensity((int)System.Math.Round(v)))));
            // The first choice stands for no pattern, so the sliders start hidden when it is
            // already chosen; the dropdown callback repeats the same test on every change.
            sliders.style.display = p.Chosen == p.Choices[0] ? DisplayStyle.None : DisplayStyle.Flex;
            content.Add(UiControls.Row("Pattern", UiControls.Dropdown(p.Choices, p.Chosen, t => t,
                chosen =>
                {
                    // The choice is reported to the page before the sliders' visibility is
                    // updated.
                    p.OnChosen(chosen);
                    sliders.style.display = chosen == p.Choices[0] ? DisplayStyle.None : DisplayStyle.Flex;
                })));
            content.Add(sliders);
        }

        private static VisualElement Row(BubbleRowPage row)
        {
            var box = new VisualElement();
            box.style.flexShrink = 0f;
            // saved is what was last applied and drives the swatch; pending collects picker edits
            // and only becomes saved on Apply.
            string saved = row.Hex;
            string pending = row.Hex;
            bool useGame = row.UseGame;
            // The colour the setting takes: a swatch showing it, a picker hidden
            // until Pick, and an Apply under the picker that saves it.
            var swatch = new VisualElement();
            swatch.style.width = 28; swatch.style.height = 22; swatch.style.flexShrink = 0;
            swatch.style.marginLeft = 6;
            UiKit.Radius(swatch, 4f); UiKit.Borders(swatch, 1f, UiKit.Border);
            // The game-default switch. Toggling it applies at once; the picker
            // and its "Apply" are for choosing the colour itself.
            var toggleSlot = new VisualElement();
            toggleSlot.style.flexShrink = 0;
            // swatchLook is declared before buildToggle because the toggle's callback calls it; it
            // is assigned before any toggle change can run.
            System.Action swatchLook = null;
            System.Action buildToggle = null;
            buildToggle = () =>
            {
                toggleSlot.Clear();
                toggleSlot.Add(UiControls.Toggle("Default color", useGame, v =>
                {
                    useGame = v; row.OnUseGame(v);
                    swatchLook();
                }));
            };
            swatchLook = () =>
            {
                // A saved value that does not parse leaves the swatch background unchanged;
                // opacity and tooltip still follow the flag.
                if (ColorUtility.TryParseHtmlString(saved, out var c)) swatch.style.backgroundColor = c;
                swatch.style.opacity = useGame ? 0.35f : 1f;
                swatch.tooltip = saved + (useGame ? " (not used while 'Default color' is on)" : "");
            };
            buildToggle();
            swatchLook();
            // The picker's callback only updates pending, so moving the picker changes nothing in
            // the setting until Apply.
            var picker = new UiColorPicker(saved, hex => pending = hex);
            var hexField = picker.Root.Q<TextField>();
            var panel = new VisualElement();
            panel.style.flexShrink = 0; panel.style.display = DisplayStyle.None;
            panel.Add(picker.Root);
            bool open = false;
            System.Action<bool> setOpen = value =>
            {
                open = value;
                // Opening resets the picker and pending to the saved colour, so a pick closed
                // without Apply is discarded; closing leaves them as they are.
                if (open && ColorUtility.TryParseHtmlString(saved, out var c)) { picker.Set(c); pending = saved; }
                panel.style.display = open ? DisplayStyle.Flex : DisplayStyle.None;
            };
            var apply = UiControls.Button("Apply", () =>
            {
                // Typed hex wins over the picker if it parses.
                string typed = hexField?.value?.Trim();
                if (!string.IsNullOrEmpty(typed))
                {
                    // A missing '#' is added and only a seven-character result that parses is
                    // taken, uppercased: "ff8800" becomes "#FF8800", while "fff" gives "#fff" and
                    // keeps the picker's pending value.
                    string h = typed.StartsWith("#") ? typed : "#" + typed;
                    if (h.Length == 7 && ColorUtility.TryParseHtmlString(h, out _)) pending = h.ToUpperInvariant();
                }
                row.OnHex(pending);
                saved = pending;
                // Applying a colour means using it, so the flag is cleared and reported, and the
                // toggle is rebuilt from useGame because the existing one still shows on.
                if (useGame) { useGame = false; row.OnUseGame(false); buildToggle(); }
                swatchLook();
                setOpen(false);
            }, true);
            panel.Add(UiControls.Line(apply, UiControls.Note("Saves the colour and turns 'Default color' off for this row.")));
            // Named so this row's controls can be found.
            var pick = UiControls.Button("Pick colour", () => setOpen(!open));
            // Spaces are removed from the names, e.g. a label "Rim glow" yields "CmbPick_Rimglow".
            string label = row.Label.Replace(" ", "");
            pick.name = "CmbPick_" + label;
            apply.name = "CmbApply_" + label;
            // hexField is null when the picker root holds no TextField; Apply then skips the typed
            // value as well.
            if (hexField != null) hexField.name = "CmbHex_" + label;
            box.Add(UiControls.Row(row.Label, UiControls.Line(toggleSlot, pick, swatch)));
            box.Add(panel);
            return box;
        }
    }
}
