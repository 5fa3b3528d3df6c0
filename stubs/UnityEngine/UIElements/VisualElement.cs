// Stand-in for the Unity engine (UnityEngine.UIElements): the element tree, its inline style, queries and a text dump.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.UIElements;

public enum DisplayStyle { Flex, None }
public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }
public enum WhiteSpace { Normal, NoWrap }

/// <summary>An element's inline style as plain values; no layout is computed.</summary>
public sealed class IStyle
{
    public DisplayStyle display;
    public FlexDirection flexDirection;
    public Align alignItems;
    public WhiteSpace whiteSpace;
    public float width, height, flexGrow, flexShrink = 1f, opacity = 1f, fontSize;
    public float marginLeft, marginRight, marginTop, marginBottom;
    public float borderLeftWidth, borderRightWidth, borderTopWidth, borderBottomWidth;
    public float borderTopLeftRadius, borderTopRightRadius, borderBottomLeftRadius, borderBottomRightRadius;
    public Color color, backgroundColor, borderLeftColor, borderRightColor, borderTopColor, borderBottomColor;
}

/// <summary>The result of Query: the matches, in tree order.</summary>
public sealed class UQueryBuilder<T> where T : VisualElement
{
    private readonly List<T> _found;
    internal UQueryBuilder(List<T> found) { _found = found; }
    public void ForEach(Action<T> action) { foreach (T e in _found) action(e); }
    public List<T> ToList() => new List<T>(_found);
}

public class VisualElement
{
    private readonly List<VisualElement> _children = new List<VisualElement>();

    public string name { get; set; }
    public string tooltip { get; set; }
    public object userData { get; set; }
    public IStyle style { get; } = new IStyle();
    public VisualElement parent { get; private set; }
    /// <summary>Where Add, Clear, Children and the indexer work (a ScrollView's inner element).</summary>
    public virtual VisualElement contentContainer => this;
    public int childCount => contentContainer._children.Count;
    public VisualElement this[int index] => contentContainer._children[index];
    public IEnumerable<VisualElement> Children() => contentContainer._children.ToArray();

    public void Add(VisualElement child) => contentContainer.AddDirect(child);

    public void Remove(VisualElement child)
    {
        if (contentContainer._children.Remove(child)) child.parent = null;
    }

    public void Clear()
    {
        foreach (VisualElement c in contentContainer._children) c.parent = null;
        contentContainer._children.Clear();
    }

    internal void AddDirect(VisualElement child)
    {
        child.parent?._children.Remove(child);
        child.parent = this;
        _children.Add(child);
    }

    /// <summary>The first element (this one included) of type T with that name (any name when null).</summary>
    public T Q<T>(string name = null) where T : VisualElement
    {
        List<T> found = Query<T>(name).ToList();
        return found.Count > 0 ? found[0] : null;
    }

    public VisualElement Q(string name) => Q<VisualElement>(name);

    public UQueryBuilder<T> Query<T>(string name = null) where T : VisualElement
    {
        var found = new List<T>();
        Collect(name, found);
        return new UQueryBuilder<T>(found);
    }

    private void Collect<T>(string name, List<T> found) where T : VisualElement
    {
        if (this is T t && (name == null || this.name == name)) found.Add(t);
        foreach (VisualElement c in _children) c.Collect(name, found);
    }

    // ---- stand-in only: the screen as text ----

    internal virtual string DumpText => null;
    internal virtual string DumpValue => null;

    /// <summary>
    /// Stand-in only: one line per shown element, `Type name "text or label" = value (tip: tooltip)`,
    /// indented two spaces per shown ancestor. Hidden subtrees (display None) are left out; plain unnamed
    /// containers give no line of their own, and a plain unnamed row (flexDirection Row) prints its
    /// shown descendants on one line joined by " | ".
    /// </summary>
    public string Dump()
    {
        var sb = new StringBuilder();
        DumpInto(sb, 0);
        return sb.ToString().TrimEnd('\n');
    }

    private void DumpInto(StringBuilder sb, int depth)
    {
        if (style.display == DisplayStyle.None) return;
        string line = Describe();
        if (line == null && style.flexDirection == FlexDirection.Row)
        {
            var parts = new List<string>();
            Flatten(parts);
            if (parts.Count > 0) sb.Append(' ', depth * 2).Append(string.Join(" | ", parts)).Append('\n');
            return;
        }
        if (line != null) sb.Append(' ', depth * 2).Append(line).Append('\n');
        foreach (VisualElement c in _children) c.DumpInto(sb, line != null ? depth + 1 : depth);
    }

    private void Flatten(List<string> parts)
    {
        foreach (VisualElement c in _children)
        {
            if (c.style.display == DisplayStyle.None) continue;
            string line = c.Describe();
            if (line != null) parts.Add(line);
            c.Flatten(parts);
        }
    }

    private string Describe()
    {
        bool plain = GetType() == typeof(VisualElement);
        if (plain && string.IsNullOrEmpty(name) && string.IsNullOrEmpty(tooltip)) return null;
        var sb = new StringBuilder(GetType().Name);
        if (!string.IsNullOrEmpty(name)) sb.Append(' ').Append(name);
        if (!string.IsNullOrEmpty(DumpText)) sb.Append(" \"").Append(DumpText.Replace("\n", "\\n")).Append('"');
        if (DumpValue != null) sb.Append(" = ").Append(DumpValue);
        if (!string.IsNullOrEmpty(tooltip)) sb.Append(" (tip: ").Append(tooltip).Append(')');
        return sb.ToString();
    }
}
