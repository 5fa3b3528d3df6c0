// Stand-in for the BepInEx mod loader (BepInEx.Configuration): setting identity, description and value limits.
using System;

namespace BepInEx.Configuration;

/// <summary>Section and key of one setting; equal when both match (ordinal).</summary>
public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
{
    /// <summary>
    /// Section and key go unchecked here. BepInEx throws ArgumentException for characters such as
    /// '=', '[', ']' or a line break that would break the file.
    /// </summary>
    public ConfigDefinition(string section, string key)
    {
        Section = section;
        Key = key;
    }

    public string Section { get; }
    public string Key { get; }

    public bool Equals(ConfigDefinition other) => other != null && other.Section == Section && other.Key == Key;
    public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
    public override int GetHashCode() => HashCode.Combine(Section, Key);
    public override string ToString() => Section + "." + Key;
}

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        Description = description ?? "";
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
}

/// <summary>Limits a setting's values; the entry clamps every value it takes.</summary>
public abstract class AcceptableValueBase
{
    protected AcceptableValueBase(Type valueType)
    {
        ValueType = valueType;
    }

    public Type ValueType { get; }
    public abstract object Clamp(object value);
    public abstract bool IsValid(object value);
    /// <summary>The "# ..." comment line written above the entry in the file.</summary>
    internal abstract string Comment();
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    /// <summary>
    /// There is no check here that the minimum is below the maximum, unlike BepInEx, which throws
    /// ArgumentException for such a range.
    /// </summary>
    public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public T MinValue { get; }
    public T MaxValue { get; }

    public override object Clamp(object value)
    {
        T v = (T)value;
        if (MinValue.CompareTo(v) > 0)
        {
            return MinValue;
        }
        return MaxValue.CompareTo(v) < 0 ? MaxValue : v;
    }

    public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;

    internal override string Comment() => "# Acceptable value range: From "
        + TomlTypeConverter.ConvertToString(MinValue, typeof(T)) + " to " + TomlTypeConverter.ConvertToString(MaxValue, typeof(T));
}

public sealed class SettingChangedEventArgs : EventArgs
{
    public SettingChangedEventArgs(ConfigEntryBase changedSetting)
    {
        ChangedSetting = changedSetting;
    }

    public ConfigEntryBase ChangedSetting { get; }
}
