// Stand-in for the BepInEx mod loader (BepInEx.Configuration): one bound setting and its value.
using System;
using System.Collections.Generic;

namespace BepInEx.Configuration;

public abstract class ConfigEntryBase
{
    protected ConfigEntryBase(ConfigFile owner, ConfigDefinition definition, Type settingType, object defaultValue,
        ConfigDescription description)
    {
        Owner = owner;
        Definition = definition;
        SettingType = settingType;
        DefaultValue = defaultValue;
        Description = description;
    }

    internal ConfigFile Owner { get; }
    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);

    /// <summary>Parses and sets the value (events as for Value); text that does not parse is logged and ignored.</summary>
    public void SetSerializedValue(string value) => Load(value, true);

    internal void Load(string text, bool raise)
    {
        // Only format, argument, overflow and invalid-cast errors are caught and logged as a
        // warning here, so any other exception from parsing or from Set reaches the caller;
        // BepInEx's own SetSerializedValue catches every exception and logs it.
        try
        {
            Set(TomlTypeConverter.ConvertToValue(text, SettingType), raise);
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
        {
            ConfigFile.Log.LogWarning($"Config value of setting \"{Definition}\" could not be parsed and will be ignored. "
                + $"Reason: {e.Message}; Value: {text}");
        }
    }

    /// <summary>Clamps and stores the value; true when it changed (then events run if <paramref name="raise"/>).</summary>
    internal abstract bool Set(object value, bool raise);

    protected object ClampValue(object value) => Description.AcceptableValues == null ? value : Description.AcceptableValues.Clamp(value);
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _value;

    internal ConfigEntry(ConfigFile owner, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : base(owner, definition, typeof(T), defaultValue, description)
    {
        _value = defaultValue;
    }

    /// <summary>Raised (before the file's SettingChanged) when Value changes.</summary>
    public event EventHandler SettingChanged;

    public T Value
    {
        get { return _value; }
        set { Set(value, true); }
    }

    public override object BoxedValue
    {
        get { return _value; }
        set { Set(value, true); }
    }

    internal override bool Set(object value, bool raise)
    {
        T v = (T)ClampValue(value);
        if (EqualityComparer<T>.Default.Equals(v, _value))
        {
            return false;
        }
        _value = v;
        if (raise)
        {
            SettingChanged?.Invoke(this, EventArgs.Empty);
            Owner.OnSettingChanged(this);
        }
        return true;
    }
}
