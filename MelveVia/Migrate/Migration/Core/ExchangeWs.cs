/*
 * Empty subclass of ReportingLayoutCategoryAttribute with no members of its own.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class ExchangeWs : ReportingLayoutCategoryAttribute
    {
    }
}
