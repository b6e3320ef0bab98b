/*
 * Declares one method that returns the current Configuration object.
 */
namespace MelveVia.Migrate.Migration.Core.ConfigProvider
{
    public interface IConfigurationProvider
    {
        Configuration GetConfiguration();
    }
}
