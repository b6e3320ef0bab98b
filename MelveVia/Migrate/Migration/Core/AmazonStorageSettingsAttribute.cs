/*
 * Declares two empty attribute subclasses that add nothing to their base classes.
 */
namespace MelveVia.Migrate.Migration.Core
{
    using MelveVia.Migrate.Common;

    public class Amazon : ReportingLayoutCategoryAttribute
    {
    }

    public class AmazonStorageSettingsAttribute : ConfigurationAttribute
    {
    }
}
