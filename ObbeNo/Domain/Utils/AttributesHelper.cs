using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Utils;

/// <summary>
/// Reads attributes of enum values.
/// </summary>
public static class AttributesHelper
{
    /// <summary>
    /// The attribute of the value's member; null when the value has none or names no member.
    /// </summary>
    public static T? ReadEnumAttribute<T>(Enum value) where T : Attribute
    {
        return value.ReadEnumAttribute<T>();
    }
}
