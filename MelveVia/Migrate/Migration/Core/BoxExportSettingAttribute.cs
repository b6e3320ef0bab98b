/*
 * Empty subclass of ConfigurationAttribute that adds no members.
 */
namespace MelveVia.Migrate.Migration.Core;

public class BoxExportSettingAttribute : ConfigurationAttribute
{
}
