/*
 * Declares DeprovisioningAttribute, a ConfigurationAttribute subclass that adds no members.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class DeprovisioningAttribute : ConfigurationAttribute
    {
    }
}
