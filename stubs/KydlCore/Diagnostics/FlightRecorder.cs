// Stand-in for the maker's core library (KydlCore): diagnostics list of tracked objects.
using System;
using System.Collections.Generic;

namespace KydlCore.Features.Diagnostics.Contracts;

/// <summary>Objects tracked for diagnostics, each with a label and a state read on demand.</summary>
public static class FlightRecorder
{
    static readonly List<(object Target, string Label)> Items = new List<(object Target, string Label)>();
    static readonly List<Func<string>> States = new List<Func<string>>();

    public static IReadOnlyList<(object Target, string Label)> Tracked => Items;

    /// <summary>Tracks the target (tracking it again replaces its label and state).</summary>
    public static void Track(object target, string label, Func<string> state)
    {
        Untrack(target);
        Items.Add((target, label));
        States.Add(state);
    }

    public static void Untrack(object target)
    {
        int i = Items.FindIndex(t => ReferenceEquals(t.Target, target));
        if (i < 0) return;
        Items.RemoveAt(i);
        States.RemoveAt(i);
    }
}
