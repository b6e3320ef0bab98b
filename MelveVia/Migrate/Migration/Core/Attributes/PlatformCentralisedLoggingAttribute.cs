/*
 * Marker attribute for fields that carries no data and may appear only once per field.
 */
namespace MelveVia.Migrate.Migration.Core.Attributes;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class PlatformCentralisedLoggingAttribute : Attribute
{
}
