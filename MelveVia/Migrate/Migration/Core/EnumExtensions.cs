using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using MelveVia.Migrate.Migration.Core.Attributes;

namespace MelveVia.Migrate.Migration.Core;

public static class EnumExtensions
{
    /// <summary>
    /// Converts by member name, ignoring case. It throws if TEnum has no member with that name.
    /// </summary>
    public static TEnum ConvertEnum<TEnum>(this Enum source)
    {
        // A value with other spellings has several names; the first that TEnum knows is taken.
        string name = MemberNames(source).FirstOrDefault(n => Enum.TryParse(typeof(TEnum), n, true, out _)) ?? source.ToString();
        return (TEnum)Enum.Parse(typeof(TEnum), name, true);
    }
    
    /// <summary>
    /// Uses the UserTypeDescription attribute when one is present, and otherwise the member name.
    /// </summary>
    public static string GetDescription(this UserType userType)
    {
        var attributes = userType.ReadEnumAttribute<UserTypeDescriptionAttribute>();
        return attributes?.Description ?? MemberNames(userType).First();
    }

    /// <summary>
    /// Uses the Description attribute when one is present, and otherwise the member name.
    /// </summary>
    public static string GetDescription(this Enum value)
    {
        return value.ReadEnumAttribute<DescriptionAttribute>()?.Description ?? MemberNames(value).FirstOrDefault() ?? value.ToString();
    }

    /// <summary>
    /// Reads an attribute of the member that holds this value. Where other spellings share the
    /// value, ToString may return any of them, so every member with the value is searched, the
    /// first declared first.
    /// </summary>
    public static T ReadEnumAttribute<T>(this Enum value) where T : Attribute
    {
        return Members(value).Select(f => f.GetCustomAttribute<T>()).FirstOrDefault(a => a != null);
    }

    private static IEnumerable<FieldInfo> Members(Enum value)
    {
        return value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => Equals(f.GetValue(null), value));
    }

    private static IEnumerable<string> MemberNames(Enum value)
    {
        return Members(value).Select(f => f.Name);
    }
}
