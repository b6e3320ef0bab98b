namespace MelveVia.Migrate.Migration.Core;

/// <summary>
///     Categorize a setting as being for SharePoint.
/// </summary>
public class SharePoint : ReportingLayoutCategoryAttribute
{
    public SharePoint()
    {
    }
}
