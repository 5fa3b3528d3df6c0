// Stand-in for the BepInEx mod loader (BepInEx.Configuration): setting values to and from file text.
using System;
using System.Globalization;

namespace BepInEx.Configuration;

/// <summary>Invariant-culture text of bool, numbers, string and enums (by name).</summary>
public static class TomlTypeConverter
{
    internal static bool CanConvert(Type type) => type.IsEnum || type == typeof(string) || type.IsPrimitive;

    public static string ConvertToString(object value, Type valueType)
    {
        if (valueType == typeof(bool))
        {
            return (bool)value ? "true" : "false";
        }
        return value is IFormattable formattable && !valueType.IsEnum
            ? formattable.ToString(null, CultureInfo.InvariantCulture)
            : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static object ConvertToValue(string value, Type valueType)
    {
        if (valueType.IsEnum)
        {
            return Enum.Parse(valueType, value.Trim(), true);
        }
        if (valueType == typeof(bool))
        {
            return bool.Parse(value.Trim());
        }
        if (valueType == typeof(string))
        {
            // Strings pass through unescaped here, unlike BepInEx, which escapes backslashes and
            // line breaks when writing and unescapes them when reading.
            return value;
        }
        if (!CanConvert(valueType))
        {
            throw new ArgumentException("No converter for type " + valueType.FullName);
        }
        return Convert.ChangeType(value.Trim(), valueType, CultureInfo.InvariantCulture);
    }
}
