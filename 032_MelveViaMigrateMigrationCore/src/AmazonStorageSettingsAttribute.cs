namespace MelveVia.Migrate.Migration.Core
{
    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Common.Reporting;

    /// <summary>
    /// A marker attribute with no members of its own. It only acts as a category tag.
    /// </summary>
    public class Amazon : ReportingLayoutCategoryAttribute
    {
    }

    public class AmazonStorageSettingsAttribute : ConfigurationAttribute
    {
    }
}
