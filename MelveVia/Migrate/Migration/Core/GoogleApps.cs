namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The google category attribute.
    /// </summary>
    public class GoogleApps : ReportingLayoutCategoryAttribute
    {
    }
}
