using System.Collections;
using System.Reflection;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace ObbeNo.Domain.Attributes;

/// <summary>
/// Writes a connection's stored settings into a batch's configuration along the
/// <see cref="ConnectionConfigMapAttribute"/>s of the settings model.
/// </summary>
public static class ConnectionConfigMapHelper
{
    /// <summary>
    /// Sets each configuration property that a setting of <paramref name="details"/> names for
    /// the side the connection takes; settings without a mapping for that side are left out.
    /// Throws InvalidOperationException when a mapping names a property the configuration lacks.
    /// </summary>
    public static void Apply(object configuration, ConnectionsDetailsBase details, PlatformConnectionType side)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(details);

        foreach (var property in details.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            foreach (var map in property.GetCustomAttributes<ConnectionConfigMapAttribute>().Where(a => a.PlatformConnectionType == side))
            {
                var target = configuration.GetType().GetProperty(map.PropertyName, BindingFlags.Public | BindingFlags.Instance)
                             ?? throw new InvalidOperationException($"{configuration.GetType().Name} has no property {map.PropertyName} for {details.GetType().Name}.{property.Name}.");
                target.SetValue(configuration, Convert(property.GetValue(details), target.PropertyType));
            }
        }
    }

    /// <summary>
    /// The reverse of <see cref="Apply"/>: sets each setting of <paramref name="details"/> that
    /// names a configuration property for the side from that property's value.
    /// </summary>
    public static void Read(object configuration, ConnectionsDetailsBase details, PlatformConnectionType side)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(details);

        foreach (var property in details.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
        {
            var map = property.GetCustomAttributes<ConnectionConfigMapAttribute>().FirstOrDefault(a => a.PlatformConnectionType == side);
            var source = map == null ? null : configuration.GetType().GetProperty(map.PropertyName, BindingFlags.Public | BindingFlags.Instance);
            if (source?.GetValue(configuration) is { } value)
            {
                property.SetValue(details, Convert(value, property.PropertyType));
            }
        }
    }

    /// <summary>
    /// The value as the configuration property's type: name/value pairs become their values (the
    /// special folder names), other values are converted as their types allow.
    /// </summary>
    internal static object? Convert(object? value, Type targetType)
    {
        if (value == null || targetType.IsInstanceOfType(value))
        {
            return value;
        }

        if (targetType == typeof(List<string>) && value is IEnumerable<NameValueStringPair> pairs)
        {
            return pairs.Select(p => p.Value).ToList();
        }

        var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
        if (underlying.IsEnum)
        {
            return Enum.ToObject(underlying, value);
        }

        return System.Convert.ChangeType(value, underlying, System.Globalization.CultureInfo.InvariantCulture);
    }
}
