/*
 * Empty subclass of ReportingLayoutCategoryAttribute that adds no members.
 */
namespace MelveVia.Migrate.Migration.Core;

public class Azure : ReportingLayoutCategoryAttribute
{
}
