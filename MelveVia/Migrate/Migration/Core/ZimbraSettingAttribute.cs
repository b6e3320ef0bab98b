/*
 * Declares ZimbraSettingAttribute, a ConfigurationAttribute subclass that adds no members.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class ZimbraSettingAttribute : ConfigurationAttribute
    {
    }
}
