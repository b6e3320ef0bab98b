/*
 * Empty subclass of ConfigurationAttribute that adds no members or behavior.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class ExchangeWsExportSettingAttribute : ConfigurationAttribute
    {
    }
}
