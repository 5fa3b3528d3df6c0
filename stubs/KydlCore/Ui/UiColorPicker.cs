// Stand-in for the maker's core library (KydlCore.Ui): a colour picker (hex field and R/G/B sliders) and a named scroll view.
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace KydlCore.Ui;

/// <summary>A hex TextField and R/G/B sliders (0-255) kept in step; an edit of either calls onChange with "#RRGGBB".</summary>
public sealed class UiColorPicker
{
    private readonly Action<string> _onChange;
    private readonly TextField _hex = new TextField("Hex");
    private readonly Slider[] _rgb = { new Slider("R", 0f, 255f), new Slider("G", 0f, 255f), new Slider("B", 0f, 255f) };

    public UiColorPicker(string hex, Action<string> onChange)
    {
        _onChange = onChange;
        Root.Add(_hex);
        _hex.RegisterValueChangedCallback(e => FromHex(e.newValue));
        foreach (Slider s in _rgb)
        {
            Root.Add(s);
            s.RegisterValueChangedCallback(e =>
            {
                _hex.SetValueWithoutNotify(Hex());
                _onChange?.Invoke(Hex());
            });
        }
        if (ColorUtility.TryParseHtmlString(hex, out Color c)) Set(c);
    }

    public VisualElement Root { get; } = new VisualElement();

    /// <summary>Shows the colour; no callback.</summary>
    public void Set(Color c)
    {
        _rgb[0].SetValueWithoutNotify(Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f));
        _rgb[1].SetValueWithoutNotify(Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f));
        _rgb[2].SetValueWithoutNotify(Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f));
        _hex.SetValueWithoutNotify(Hex());
    }

    private string Hex() => "#" + Mathf.RoundToInt(_rgb[0].value).ToString("X2") + Mathf.RoundToInt(_rgb[1].value).ToString("X2")
        + Mathf.RoundToInt(_rgb[2].value).ToString("X2");

    // Typed text that is no colour leaves the sliders and the callback alone.
    private void FromHex(string text)
    {
        string h = (text ?? "").Trim();
        if (!ColorUtility.TryParseHtmlString(h.StartsWith("#") ? h : "#" + h, out Color c)) return;
        for (int i = 0; i < 3; i++) _rgb[i].SetValueWithoutNotify(Mathf.RoundToInt(Mathf.Clamp01(i == 0 ? c.r : i == 1 ? c.g : c.b) * 255f));
        _onChange?.Invoke(Hex());
    }
}

/// <summary>A ScrollView inside an element named "fensaro-scroll" whose userData is this helper.</summary>
public sealed class UiScroll
{
    public UiScroll(VisualElement content = null)
    {
        Root = new VisualElement { name = "fensaro-scroll", userData = this };
        Root.Add(View);
        if (content != null) View.Add(content);
    }

    public VisualElement Root { get; }
    public ScrollView View { get; } = new ScrollView();
    public void ScrollTo(float y) => View.scrollOffset = new Vector2(View.scrollOffset.x, y);
}
