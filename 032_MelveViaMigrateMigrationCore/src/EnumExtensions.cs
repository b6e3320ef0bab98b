using System;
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
        return (TEnum)Enum.Parse(typeof(TEnum), source.ToString(), true);
    }
    
    /// <summary>
    /// Uses the UserTypeDescription attribute when one is present, and otherwise the member name.
    /// </summary>
    public static string GetDescription(this UserType userType)
    {
        var type = typeof (UserType);
        var memInfo = type.GetMember(userType.ToString());
        var attributes = memInfo.FirstOrDefault()?.GetCustomAttribute<UserTypeDescriptionAttribute>();
        return attributes?.Description ?? userType.ToString();
    }
}
