// Stand-in for the maker's core library (KydlCore.Ui): the UI log lane, shared colours and small style helpers.
using System.Collections.Generic;
using KydlCore.Common;
using UnityEngine;
using UnityEngine.UIElements;

namespace KydlCore.Ui;

/// <summary>UI lines in the mod's log, each prefixed "UI: ".</summary>
public static class UiLog
{
    public static void Verbose(string text) => ModLog.Verbose("UI: " + text);
    public static void Info(string text) => ModLog.Info("UI: " + text);
    public static void Warn(string text) => ModLog.Warn("UI: " + text);
    public static void Error(string text) => ModLog.Error("UI: " + text);
}

public static class UiKit
{
    public static readonly Color Text = new Color(0.92f, 0.89f, 0.82f);
    public static readonly Color TextDim = new Color(0.64f, 0.61f, 0.55f);
    public static readonly Color Gold = new Color(0.95f, 0.77f, 0.36f);
    public static readonly Color Border = new Color(0.36f, 0.32f, 0.27f);

    private static readonly List<Object> Tracked = new List<Object>();

    public static Label Label(string text, float size, Color color)
    {
        var label = new Label(text);
        label.style.fontSize = size;
        label.style.color = color;
        return label;
    }

    public static void Radius(VisualElement el, float r)
    {
        el.style.borderTopLeftRadius = r; el.style.borderTopRightRadius = r;
        el.style.borderBottomLeftRadius = r; el.style.borderBottomRightRadius = r;
    }

    public static void Borders(VisualElement el, float width, Color color)
    {
        el.style.borderLeftWidth = width; el.style.borderRightWidth = width;
        el.style.borderTopWidth = width; el.style.borderBottomWidth = width;
        el.style.borderLeftColor = color; el.style.borderRightColor = color;
        el.style.borderTopColor = color; el.style.borderBottomColor = color;
    }

    /// <summary>Ties a scene object made for the UI (a viewer rig) to the hub window: it is destroyed when the window closes.</summary>
    public static void Track(Object obj) => Tracked.Add(obj);

    internal static void DestroyTracked()
    {
        foreach (Object obj in Tracked)
        {
            if (obj != null) Object.DestroyImmediate(obj);
        }
        Tracked.Clear();
    }
}
