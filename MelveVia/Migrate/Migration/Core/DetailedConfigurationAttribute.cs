/*
 * Declares an internal, sealed ConfigurationAttribute subtype that adds no members of its own.
 */
namespace MelveVia.Migrate.Migration.Core;

internal sealed class DetailedConfigurationAttribute : ConfigurationAttribute
{
	public DetailedConfigurationAttribute()
	{ }
}
