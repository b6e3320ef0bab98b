/*
 * Empty ConfigurationAttribute subclass that declares nothing of its own.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class ExchangeWsSettingAttribute : ConfigurationAttribute
    {
    }
}
