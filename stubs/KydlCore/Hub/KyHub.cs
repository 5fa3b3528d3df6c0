// Stand-in for the maker's core library (KydlCore hub): mod titles, tabs, a config editor, and the hub window the example console drives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using KydlCore.Ui;
using UnityEngine;
using UnityEngine.UIElements;

namespace KydlCore.Features.Hub.Contracts;

public sealed class KyTab
{
    internal KyTab(string modId, string id, string title, Func<VisualElement> build, int order)
    {
        ModId = modId; Id = id; Title = title; Build = build; Order = order;
    }

    public string ModId { get; }
    public string Id { get; }
    public string Title { get; }
    public int Order { get; }
    public Func<VisualElement> Build { get; }
}

/// <summary>
/// The hub: mods (in the order first named) with titles and tabs (by Order), and one window showing an open tab
/// (GameObject "KyHub": a UIDocument whose root holds a title Label and a ScrollView holding the tab's content).
/// </summary>
public static class KyHub
{
    private static readonly List<string> Mods = new List<string>();
    private static readonly Dictionary<string, string> Titles = new Dictionary<string, string>();
    private static readonly List<KyTab> Tabs = new List<KyTab>();
    private static KyTab _open;
    private static GameObject _window;
    private static VisualElement _content;

    public static void SetModTitle(string modId, string title)
    {
        Known(modId);
        Titles[modId] = title;
    }

    /// <summary>Registers a tab; one with the same mod and tab id is replaced.</summary>
    public static KyTab AddTab(string modId, string tabId, string title, Func<VisualElement> build, int order)
    {
        Known(modId);
        Tabs.RemoveAll(t => t.ModId == modId && t.Id == tabId);
        var tab = new KyTab(modId, tabId, title, build, order);
        Tabs.Add(tab);
        UiLog.Verbose($"KyHub: tab '{title}' ({modId}/{tabId}) added");
        return tab;
    }

    public static bool RemoveTab(string modId, string tabId) => Tabs.RemoveAll(t => t.ModId == modId && t.Id == tabId) > 0;
    public static bool HasTab(string modId, string tabId) => Tabs.Exists(t => t.ModId == modId && t.Id == tabId);

    /// <summary>An editor of every entry: a heading per section, a row per entry labelled with its key, its control
    /// named after the key (bool toggle, enum dropdown, ranged number slider, else text); edits write the entry.</summary>
    public static VisualElement ConfigEntries(ConfigFile config)
    {
        var root = new VisualElement();
        List<ConfigEntryBase> entries = config.Select(kv => kv.Value).ToList();
        foreach (string section in entries.Select(e => e.Definition.Section).Distinct())
        {
            root.Add(UiControls.Heading(section));
            foreach (ConfigEntryBase entry in entries.Where(e => e.Definition.Section == section))
            {
                VisualElement edit = Editor(entry);
                (edit.Q<Slider>() ?? edit).name = entry.Definition.Key;
                root.Add(UiControls.Row(entry.Definition.Key, edit));
            }
        }
        return root;
    }

    private static VisualElement Editor(ConfigEntryBase e)
    {
        Type t = e.SettingType;
        if (t == typeof(bool)) return UiControls.Toggle("", (bool)e.BoxedValue, v => e.BoxedValue = v);
        if (t.IsEnum) return UiControls.Dropdown(Enum.GetNames(t), e.BoxedValue.ToString(), s => s, e.SetSerializedValue);
        AcceptableValueBase range = e.Description?.AcceptableValues;
        if (range != null && range.GetType().IsGenericType && range.GetType().GetGenericTypeDefinition() == typeof(AcceptableValueRange<>))
        {
            bool whole = t != typeof(float) && t != typeof(double) && t != typeof(decimal);
            float min = Convert.ToSingle(range.GetType().GetProperty("MinValue").GetValue(range), CultureInfo.InvariantCulture);
            float max = Convert.ToSingle(range.GetType().GetProperty("MaxValue").GetValue(range), CultureInfo.InvariantCulture);
            return UiControls.Slider(min, max, Convert.ToSingle(e.BoxedValue, CultureInfo.InvariantCulture), whole ? "0" : "0.##",
                v => e.BoxedValue = Convert.ChangeType(whole ? Math.Round(v) : v, t, CultureInfo.InvariantCulture));
        }
        var field = new TextField();
        field.SetValueWithoutNotify(e.GetSerializedValue());
        field.RegisterValueChangedCallback(ev => e.SetSerializedValue(ev.newValue));
        return field;
    }

    // ---- the window (stand-in console API) ----

    /// <summary>Each mod title, then its tabs in order as "  Title (id)".</summary>
    public static string Describe()
    {
        var sb = new StringBuilder();
        foreach (string mod in Mods)
        {
            sb.Append(TitleOf(mod)).Append('\n');
            List<KyTab> tabs = TabsOf(mod).ToList();
            if (tabs.Count == 0) sb.Append("  (no tabs)\n");
            foreach (KyTab tab in tabs) sb.Append("  ").Append(tab.Title).Append(" (").Append(tab.Id).Append(")\n");
        }
        return sb.Length == 0 ? "the hub has no tabs" : sb.ToString().TrimEnd('\n');
    }

    /// <summary>Opens the tab with that id or title (any mod, any case) and returns the screen.</summary>
    public static string Open(string tab)
    {
        KyTab found = Mods.SelectMany(TabsOf).FirstOrDefault(t => Same(t.Id, tab) || Same(t.Title, tab));
        if (found == null) return $"no tab '{tab}' in the hub";
        Close();
        VisualElement content;
        try
        {
            content = found.Build();
        }
        catch (Exception e)
        {
            UiLog.Error($"KyHub: tab '{found.Title}' failed to build: {e}");
            return $"tab '{found.Title}' failed to build: {e.Message}";
        }
        _window = new GameObject("KyHub");
        VisualElement root = _window.AddComponent<UIDocument>().rootVisualElement;
        root.Add(UiKit.Label(TitleOf(found.ModId) + " - " + found.Title, 20f, UiKit.Gold));
        var scroll = new ScrollView();
        root.Add(scroll);
        _content = content ?? new VisualElement();
        scroll.Add(_content);
        _open = found;
        UiLog.Verbose($"KyHub: opened '{found.Title}'");
        return Screen();
    }

    /// <summary>The open window as text (VisualElement.Dump).</summary>
    public static string Screen() => Gone() ?? _window.GetComponent<UIDocument>().rootVisualElement.Dump();

    /// <summary>Sets the n-th (1-based) shown field matching label (by name or label; exact, else case-insensitive
    /// prefix) as a user would; returns the screen or what was wrong.</summary>
    public static string Set(string label, int n, string value)
    {
        string problem = Gone();
        if (problem != null) return problem;
        var fields = new List<VisualElement>();
        Shown(_content, fields, e => e is Toggle || e is Slider || e is TextField || e is DropdownField);
        VisualElement field = Pick(fields, label, n, LabelOf, "control", out problem);
        if (field == null) return problem;
        switch (field)
        {
            case Toggle toggle:
                string v = value.Trim().ToLowerInvariant();
                if (v != "true" && v != "false" && v != "on" && v != "off") return $"'{value}' is not on/off (true, false, on, off)";
                toggle.value = v == "true" || v == "on";
                break;
            case Slider slider:
                if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return $"'{value}' is not a number";
                if (f < Math.Min(slider.lowValue, slider.highValue) || f > Math.Max(slider.lowValue, slider.highValue))
                    return string.Format(CultureInfo.InvariantCulture, "{0} is outside {1:0.##}..{2:0.##}", value, slider.lowValue, slider.highValue);
                slider.value = f;
                break;
            case DropdownField dropdown:
                string choice = dropdown.choices.FirstOrDefault(c => c == value) ?? dropdown.choices.FirstOrDefault(c => Same(c, value));
                if (choice == null) return $"'{value}' is not a choice ({string.Join(", ", dropdown.choices)})";
                dropdown.value = choice;
                break;
            case TextField text:
                text.value = value;
                break;
        }
        return Screen();
    }

    /// <summary>Clicks the n-th (1-based) shown button matching by name or text; returns the screen or what was wrong.</summary>
    public static string Click(string textOrName, int n)
    {
        string problem = Gone();
        if (problem != null) return problem;
        var buttons = new List<VisualElement>();
        Shown(_content, buttons, e => e is Button);
        var button = (Button)Pick(buttons, textOrName, n, e => ((Button)e).text, "button", out problem);
        if (button == null) return problem;
        button.Click();
        return Screen();
    }

    public static void Close()
    {
        if (_window != null) UnityEngine.Object.DestroyImmediate(_window);
        _window = null;
        _open = null;
        _content = null;
        UiKit.DestroyTracked();
    }

    private static void Known(string modId)
    {
        if (!Mods.Contains(modId)) Mods.Add(modId);
    }

    private static string TitleOf(string modId) => Titles.TryGetValue(modId, out string title) ? title : modId;
    private static IEnumerable<KyTab> TabsOf(string modId) => Tabs.Where(t => t.ModId == modId).OrderBy(t => t.Order);
    private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    private static bool Starts(string s, string key) => !string.IsNullOrEmpty(s) && s.StartsWith(key, StringComparison.OrdinalIgnoreCase);

    private static string Gone()
    {
        if (_open == null || _window == null) return "no tab open";
        return Tabs.Contains(_open) ? null : $"tab '{_open.Title}' is gone (its mod removed it)";
    }

    private static void Shown(VisualElement e, List<VisualElement> found, Func<VisualElement, bool> wanted)
    {
        if (e.style.display == DisplayStyle.None) return;
        if (wanted(e)) found.Add(e);
        foreach (VisualElement c in e.Children()) Shown(c, found, wanted);
    }

    private static VisualElement Pick(List<VisualElement> all, string key, int n, Func<VisualElement, string> label, string what, out string problem)
    {
        List<VisualElement> hits = all.Where(e => e.name == key || label(e) == key).ToList();
        if (hits.Count == 0) hits = all.Where(e => Starts(e.name, key) || Starts(label(e), key)).ToList();
        problem = hits.Count == 0 ? $"no {what} '{key}' on tab '{_open.Title}'"
            : n < 1 || n > hits.Count ? $"{hits.Count} {what}(s) match '{key}', there is no #{n}" : null;
        return problem == null ? hits[n - 1] : null;
    }

    // Own label, else the nearest shown Label before it under the same parent, looking up the tree (a Row's label).
    private static string LabelOf(VisualElement e)
    {
        string own = e switch
        {
            Toggle t => t.label,
            Slider s => s.label,
            TextField f => f.label,
            DropdownField d => d.label,
            _ => null,
        };
        if (!string.IsNullOrEmpty(own)) return own;
        for (VisualElement cur = e; cur != _content && cur.parent != null; cur = cur.parent)
        {
            List<VisualElement> siblings = cur.parent.Children().ToList();
            for (int i = siblings.IndexOf(cur) - 1; i >= 0; i--)
            {
                if (siblings[i] is Label l && siblings[i].style.display != DisplayStyle.None) return l.text;
            }
        }
        return null;
    }
}
