// Stand-in for the Unity engine (UnityEngine.UIElements): text elements, value fields with change callbacks, ScrollView, UIDocument.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements;

/// <summary>
/// The root is always present and empty in this stub; Unity's UIDocument builds it from its visual
/// tree asset and panel settings when the document is enabled.
/// </summary>
public delegate void EventCallback<in TEventType>(TEventType evt);

public sealed class ChangeEvent<T>
{
    internal ChangeEvent(T previousValue, T newValue)
    {
        this.previousValue = previousValue;
        this.newValue = newValue;
    }

    public T previousValue { get; }
    public T newValue { get; }
}

public class TextElement : VisualElement
{
    public string text { get; set; } = "";
    internal override string DumpText => text;
}

public class Label : TextElement
{
    public Label(string text = "") { this.text = text ?? ""; }
}

public class Button : TextElement
{
    public Button(Action clickEvent = null) { clicked += clickEvent; }
    public event Action clicked;
    /// <summary>Stand-in only: a user's click.</summary>
    public void Click() => clicked?.Invoke();
}

/// <summary>A labelled value; setting a different value runs the change callbacks, as a user's edit would.</summary>
public abstract class BaseField<TValue> : VisualElement
{
    private readonly List<EventCallback<ChangeEvent<TValue>>> _callbacks = new List<EventCallback<ChangeEvent<TValue>>>();
    private TValue _value;

    protected BaseField(string label) { this.label = label; }

    public string label { get; set; }

    public TValue value
    {
        get => _value;
        set
        {
            TValue next = Accept(value);
            if (EqualityComparer<TValue>.Default.Equals(next, _value)) return;
            var evt = new ChangeEvent<TValue>(_value, next);
            _value = next;
            // Callbacks run here directly and synchronously, in registration order, over a copy of
            // the list. Unity instead dispatches the ChangeEvent through the element's panel,
            // where it bubbles up the tree.
            foreach (EventCallback<ChangeEvent<TValue>> callback in _callbacks.ToArray()) callback(evt);
        }
    }

    public void SetValueWithoutNotify(TValue newValue) => _value = Accept(newValue);
    public void RegisterValueChangedCallback(EventCallback<ChangeEvent<TValue>> callback) => _callbacks.Add(callback);
    protected virtual TValue Accept(TValue v) => v;
    internal override string DumpText => label;
}

public class Toggle : BaseField<bool>
{
    public Toggle(string label = null) : base(label) { }
    internal override string DumpValue => value ? "true" : "false";
}

public class TextField : BaseField<string>
{
    public TextField(string label = null) : base(label) { SetValueWithoutNotify(""); }
    internal override string DumpValue => "\"" + value + "\"";
}

/// <summary>A float between lowValue and highValue; values outside are clamped.</summary>
public class Slider : BaseField<float>
{
    public Slider(string label = null, float start = 0f, float end = 10f) : base(label)
    {
        lowValue = start;
        highValue = end;
        SetValueWithoutNotify(start);
    }

    public float lowValue { get; set; }
    public float highValue { get; set; }
    protected override float Accept(float v) => Mathf.Clamp(v, Mathf.Min(lowValue, highValue), Mathf.Max(lowValue, highValue));
    internal override string DumpValue => string.Format(CultureInfo.InvariantCulture, "{0:0.##} [{1:0.##}..{2:0.##}]", value, lowValue, highValue);
}

/// <summary>One of its choices as a string; index is the chosen position (-1 for none).</summary>
public class DropdownField : BaseField<string>
{
    public DropdownField(string label, List<string> choices, int defaultIndex) : base(label)
    {
        this.choices = choices ?? new List<string>();
        SetValueWithoutNotify(defaultIndex >= 0 && defaultIndex < this.choices.Count ? this.choices[defaultIndex] : null);
    }

    public List<string> choices { get; set; }

    public int index
    {
        get => value == null ? -1 : choices.IndexOf(value);
        set => this.value = value >= 0 && value < choices.Count ? choices[value] : null;
    }

    internal override string DumpValue => value + " {" + string.Join(", ", choices) + "}";
}

/// <summary>Children go into its contentContainer; scrollOffset is kept as set (no layout here).</summary>
public class ScrollView : VisualElement
{
    private readonly VisualElement _content = new VisualElement();

    public ScrollView() { AddDirect(_content); }

    public override VisualElement contentContainer => _content;
    public Vector2 scrollOffset { get; set; }
    internal override string DumpValue => scrollOffset.ToString();
}

public class UIDocument : MonoBehaviour
{
    public VisualElement rootVisualElement { get; } = new VisualElement();
}
