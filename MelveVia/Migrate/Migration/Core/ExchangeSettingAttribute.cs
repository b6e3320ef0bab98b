/*
 * Empty subclass of ConfigurationAttribute that declares nothing beyond what it inherits.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class ExchangeSettingAttribute : ConfigurationAttribute
    {
    }
}
