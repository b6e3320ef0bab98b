using System;
using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core;

public static class EnumUtil
{
    /// <summary>
    /// The value that a DefaultValue attribute on the enum type names, such as 1 for
    /// MigrationPlatformExport, else the value 0.
    /// </summary>
    public static object GetDefaultValue(Type enumType)
    {
        var attribute = (DefaultValueAttribute)Attribute.GetCustomAttribute(enumType, typeof(DefaultValueAttribute));
        return Enum.ToObject(enumType, attribute?.Value ?? 0);
    }
}
