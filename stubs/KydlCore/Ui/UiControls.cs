// Stand-in for the maker's core library (KydlCore.Ui): the stock controls a tab is built from.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UIElements;

namespace KydlCore.Ui;

public static class UiControls
{
    public static Label Heading(string text)
    {
        Label label = UiKit.Label(text, 18f, UiKit.Gold);
        label.style.marginTop = 8f;
        return label;
    }

    public static Label Note(string text)
    {
        Label label = UiKit.Label(text, 13f, UiKit.TextDim);
        label.style.whiteSpace = WhiteSpace.Normal;
        return label;
    }

    public static Toggle Toggle(string label, bool value, Action<bool> onChange)
    {
        var toggle = new Toggle(label);
        toggle.SetValueWithoutNotify(value);
        toggle.RegisterValueChangedCallback(e => onChange?.Invoke(e.newValue));
        return toggle;
    }

    /// <summary>A label column, then the control taking the rest of the line.</summary>
    public static VisualElement Row(string label, VisualElement control)
    {
        Label name = UiKit.Label(label, 14f, UiKit.Text);
        name.style.width = 220f;
        name.style.flexShrink = 0f;
        control.style.flexGrow = 1f;
        return Line(name, control);
    }

    /// <summary>A slider with its value shown beside it in the given format.</summary>
    public static VisualElement Slider(float min, float max, float value, string format, Action<float> onChange)
    {
        var slider = new Slider(null, min, max);
        slider.SetValueWithoutNotify(value);
        slider.style.flexGrow = 1f;
        Label shown = UiKit.Label(slider.value.ToString(format, CultureInfo.InvariantCulture), 14f, UiKit.Text);
        slider.RegisterValueChangedCallback(e =>
        {
            shown.text = e.newValue.ToString(format, CultureInfo.InvariantCulture);
            onChange?.Invoke(e.newValue);
        });
        return Line(slider, shown);
    }

    /// <summary>Shows text(choice) for each choice; onChosen gets the choice itself.</summary>
    public static DropdownField Dropdown(IList<string> choices, string chosen, Func<string, string> text, Action<string> onChosen)
    {
        var shown = new List<string>();
        foreach (string c in choices) shown.Add(text != null ? text(c) : c);
        var field = new DropdownField(null, shown, choices.IndexOf(chosen));
        field.RegisterValueChangedCallback(e =>
        {
            if (field.index >= 0) onChosen?.Invoke(choices[field.index]);
        });
        return field;
    }

    public static VisualElement Line(params VisualElement[] items)
    {
        var line = new VisualElement { style = { flexDirection = FlexDirection.Row, alignItems = Align.Center, flexShrink = 0f } };
        foreach (VisualElement item in items) line.Add(item);
        return line;
    }

    public static Button Button(string text, Action onClick, bool primary = false)
    {
        var button = new Button(onClick) { text = text };
        if (primary)
        {
            button.style.backgroundColor = UiKit.Gold;
            button.style.color = Color.black;
        }
        return button;
    }
}
