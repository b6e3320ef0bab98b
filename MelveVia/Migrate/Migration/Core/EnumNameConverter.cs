using System;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Gives the display text of an enum value: its Description attribute, else its member name.
/// </summary>
public static class EnumNameConverter
{
    /// <summary>
    /// A value that is not of an enum type gives its ToString(), and null gives an empty string.
    /// </summary>
    public static string GetDescription(Type enumType, object value)
    {
        if (value == null)
        {
            return string.Empty;
        }

        return enumType.IsEnum && Enum.IsDefined(enumType, value) ? ((Enum)Enum.ToObject(enumType, value)).GetDescription() : value.ToString();
    }
}
