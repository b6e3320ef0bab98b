/*
 * Declares a subclass that adds nothing to ReportingLayoutCategoryAttribute.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class Dropbox : ReportingLayoutCategoryAttribute
    {
    }
}
