/*
 * Configuration attribute type that adds no members to its base.
 */
namespace MelveVia.Migrate.Migration.Core;

public class FileFilterAttribute : ConfigurationAttribute
{
}
