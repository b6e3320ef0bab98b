/*
 * Empty subclass of ReportingLayoutCategoryAttribute that adds no members of its own.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class Exchange2003 : ReportingLayoutCategoryAttribute
    {
    }
}
