/*
 * Reporting-layout category attribute with an empty constructor and nothing added to its base.
 */
namespace MelveVia.Migrate.Migration.Core;

public class OracleCommunicationsCategory : ReportingLayoutCategoryAttribute
{
   public OracleCommunicationsCategory()
   {
   }
}
