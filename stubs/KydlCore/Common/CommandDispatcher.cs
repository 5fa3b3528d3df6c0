// Stand-in for the maker's core library (KydlCore): test-hook attribute and command dispatcher.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace KydlCore.Common;

/// <summary>Marks a static method as a test-hook command with the given name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class TestHookAttribute : Attribute
{
    public string Name { get; }
    public TestHookAttribute(string name) { Name = name; }
}

/// <summary>
/// Runs a command line: the [TestHook] method named by the first word, the other words (double
/// quotes group) converted to its parameter types. Each call is traced.
/// </summary>
public sealed class CommandDispatcher : IDisposable
{
    static readonly List<CommandDispatcher> Registered = new List<CommandDispatcher>();
    readonly Dictionary<string, MethodInfo> _hooks = new Dictionary<string, MethodInfo>(StringComparer.Ordinal);
    readonly Action<string> _trace;

    public CommandDispatcher(Action<string> trace) { _trace = trace; }

    /// <summary>Collects every [TestHook] static method of the assembly; returns how many were found.</summary>
    public int Register(Assembly assembly)
    {
        Type[] types;
        try { types = assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types; }
        int found = 0;
        foreach (Type t in types)
        {
            if (t == null) continue;
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                TestHookAttribute a = m.GetCustomAttribute<TestHookAttribute>();
                if (a == null) continue;
                _hooks[a.Name] = m;
                found++;
            }
        }
        if (!Registered.Contains(this)) Registered.Add(this);
        return found;
    }

    public bool Knows(string command) => command != null && _hooks.ContainsKey(command);

    public void Dispose()
    {
        Registered.Remove(this);
    }

    /// <summary>Routes a line to the registered dispatcher that knows its command.</summary>
    public static string RunLine(string line)
    {
        List<string> words = Split(line);
        string name = words.Count > 0 ? words[0] : "";
        CommandDispatcher target = null;
        foreach (CommandDispatcher d in Registered)
            if (d.Knows(name)) { target = d; break; }
        return target != null ? target.Run(line) : Unknown(name);
    }

    public string Run(string line)
    {
        string result = Execute(line);
        _trace?.Invoke("CommandDispatcher: " + line + " -> " + result);
        return result;
    }

    string Execute(string line)
    {
        List<string> words = Split(line);
        if (words.Count == 0 || !_hooks.TryGetValue(words[0], out MethodInfo m))
            return Unknown(words.Count > 0 ? words[0] : "");
        ParameterInfo[] ps = m.GetParameters();
        int required = 0;
        foreach (ParameterInfo p in ps)
            if (!p.IsOptional) required++;
        int given = words.Count - 1;
        if (given < required || given > ps.Length) return "usage: " + Usage(words[0], ps);
        object[] args = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            if (i >= given) { args[i] = ps[i].DefaultValue; continue; }
            if (!TryConvert(words[i + 1], ps[i].ParameterType, out args[i]))
                return $"parameter '{ps[i].Name}' needs type {TypeName(ps[i].ParameterType)}, not '{words[i + 1]}' ({Usage(words[0], ps)})";
        }
        object value;
        try { value = m.Invoke(null, args); }
        catch (TargetInvocationException e)
        {
            Exception inner = e.InnerException ?? e;
            return $"{words[0]} failed: {inner.GetType().Name}: {inner.Message}";
        }
        if (m.ReturnType == typeof(void)) return "ok";
        if (value == null) return "null";
        return value is IConvertible ? Convert.ToString(value, CultureInfo.InvariantCulture) : value.ToString();
    }

    static string Unknown(string name) => "unknown command '" + name + "'";

    static string Usage(string name, ParameterInfo[] ps)
    {
        StringBuilder sb = new StringBuilder(name);
        foreach (ParameterInfo p in ps)
            sb.Append(p.IsOptional ? " [" : " <").Append(p.Name).Append(':').Append(TypeName(p.ParameterType)).Append(p.IsOptional ? "]" : ">");
        return sb.ToString();
    }

    static string TypeName(Type t) =>
        t == typeof(string) ? "string" : t == typeof(bool) ? "bool" : t == typeof(float) ? "float" : t == typeof(double) ? "double" : t.Name;

    static bool TryConvert(string word, Type t, out object value)
    {
        CultureInfo inv = CultureInfo.InvariantCulture;
        value = null;
        if (t == typeof(string)) value = word;
        else if (t == typeof(bool))
        {
            string w = word.ToLowerInvariant();
            if (w == "true" || w == "on" || w == "1") value = true;
            else if (w == "false" || w == "off" || w == "0") value = false;
        }
        else if (t == typeof(float)) { if (float.TryParse(word, NumberStyles.Float, inv, out float v)) value = v; }
        else if (t == typeof(double)) { if (double.TryParse(word, NumberStyles.Float, inv, out double v)) value = v; }
        return value != null;
    }

    /// <summary>Splits at white space; double quotes group words (the quotes are dropped).</summary>
    static List<string> Split(string line)
    {
        List<string> words = new List<string>();
        StringBuilder word = new StringBuilder();
        bool quoted = false, any = false;
        foreach (char c in line ?? "")
        {
            if (c == '"') { quoted = !quoted; any = true; }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                if (any) words.Add(word.ToString());
                word.Clear();
                any = false;
            }
            else { word.Append(c); any = true; }
        }
        if (any) words.Add(word.ToString());
        return words;
    }
}
