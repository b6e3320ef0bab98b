/*
 * Marker attribute with no members beyond its category base.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class Pst : ReportingLayoutCategoryAttribute
    {
        public Pst()
            : base()
        {
        }
    }
}
