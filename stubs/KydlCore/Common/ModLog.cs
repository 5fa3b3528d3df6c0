// Stand-in for the maker's core library (KydlCore): the mod's log lanes.
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using KydlCore.Core;

namespace KydlCore.Common;

/// <summary>
/// Info/Warn/Error always; Verbose, State, Decision and Every only while debug is on (as info lines
/// prefixed "[verbose] "). Every/IsDue are timed by the clock given to Init. Before Init lines go to the console.
/// </summary>
public static class ModLog
{
    static ManualLogSource _log;
    static Func<bool> _debugOn;
    static IClock _clock;
    static readonly Dictionary<string, float> Stamps = new Dictionary<string, float>();

    public static void Init(ManualLogSource log, Func<bool> debugOn, IClock clock)
    {
        _log = log;
        _debugOn = debugOn;
        _clock = clock;
        Stamps.Clear();
    }

    public static bool DebugOn => _debugOn != null && _debugOn();

    public static void Verbose(string text)
    {
        if (DebugOn) Write(0, "[verbose] " + text);
    }

    public static void Info(string text) => Write(0, text);
    public static void Warn(string text) => Write(1, text);
    public static void Error(string text) => Write(2, text);

    public static void State(string what, string from, string to, string detail) =>
        Verbose($"state: {what}: {from} -> {to} ({detail})");

    public static void Decision(string what, string choice, string detail) =>
        Verbose($"decision: {what} = {choice} ({detail})");

    /// <summary>True when the key was never written through Every or `seconds` have passed since.</summary>
    public static bool IsDue(string key, double seconds) =>
        !Stamps.TryGetValue(key, out float at) || Now - at >= seconds;

    public static void Every(string key, double seconds, string text)
    {
        if (!IsDue(key, seconds)) return;
        Stamps[key] = Now;
        Verbose(text);
    }

    static float Now => _clock != null ? _clock.Now : 0f;

    static void Write(int level, string text)
    {
        if (_log == null) Console.WriteLine((level == 2 ? "[Error] " : level == 1 ? "[Warning] " : "[Info] ") + text);
        else if (level == 2) _log.LogError(text);
        else if (level == 1) _log.LogWarning(text);
        else _log.LogInfo(text);
    }
}
