/*
 * Defines Zimbra as a subclass of ReportingLayoutCategoryAttribute that adds nothing.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class Zimbra : ReportingLayoutCategoryAttribute
    {
    }
}
