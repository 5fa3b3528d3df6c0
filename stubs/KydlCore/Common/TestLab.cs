// Stand-in for the maker's core library (KydlCore): in-game test runner and test arena.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace KydlCore.Common;

/// <summary>Runs the static checks of a type.</summary>
public static class TestLabSupport
{
    /// <summary>
    /// Runs every static parameterless method declared in the type, in declaration order. A method
    /// passes when it returns without throwing (a bool method only when it returns true).
    /// </summary>
    public static string RunInGameTests(Type type, bool log)
    {
        List<MethodInfo> tests = new List<MethodInfo>();
        foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            if (m.GetParameters().Length == 0 && !m.IsSpecialName && !m.ContainsGenericParameters
                && !m.IsDefined(typeof(CompilerGeneratedAttribute)))
                tests.Add(m);
        tests.Sort((a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
        int passed = 0;
        string failures = "";
        foreach (MethodInfo m in tests)
        {
            string problem = null;
            try
            {
                object result = m.Invoke(null, null);
                if (m.ReturnType == typeof(bool) && !(bool)result) problem = "returned false";
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException ?? e;
                problem = inner.GetType().Name + ": " + inner.Message;
            }
            if (problem == null) passed++;
            else failures += "; " + m.Name + ": " + problem;
            if (log) ModLog.Info("TestLabSupport: " + type.Name + "." + m.Name + (problem == null ? " passed" : " failed - " + problem));
        }
        string summary = passed + " passed, " + (tests.Count - passed) + " failed" + failures;
        if (log) ModLog.Info("TestLabSupport: " + type.Name + ": " + summary);
        return summary;
    }
}

/// <summary>Places the local player and test objects on the ground of a fixed test spot.</summary>
public static class TestArena
{
    /// <summary>The arena spot (its height is the ground's).</summary>
    static readonly Vector3 Spot = new Vector3(0f, 0f, 0f);

    /// <summary>Moves the local player to the arena spot on the ground.</summary>
    public static string MovePlayer()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return "no local player";
        Vector3 pos = OnGround(Spot);
        player.transform.position = pos;
        Rigidbody body = player.GetComponent<Rigidbody>();
        if (body != null)
        {
            body.position = pos;
            body.linearVelocity = Vector3.zero;
        }
        return "moved to " + pos.ToString("F1");
    }

    /// <summary>The ground point `distance` ahead of the local player, `side` * 2 m to its right.</summary>
    public static Vector3 InFront(float side, float distance)
    {
        Player player = Player.m_localPlayer;
        if (player == null) return OnGround(Spot + new Vector3(side * 2f, 0f, distance));
        Transform t = player.transform;
        Vector3 forward = t.forward, right = t.right;
        forward.y = 0f;
        right.y = 0f;
        return OnGround(t.position + forward.normalized * distance + right.normalized * (side * 2f));
    }

    static Vector3 OnGround(Vector3 at)
    {
        if (ZoneSystem.instance != null) at.y = ZoneSystem.instance.GetGroundHeight(at);
        return at;
    }
}
