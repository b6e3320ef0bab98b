/*
 * Pairs an export job type with its total item count. ToString renders them as count@type, so 250
 * items print as 250@ followed by the type's text.
 */
namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    public class ExportJob(ExportItemsJobType exportItemsJobType, int totalItemCount)
    {
        public ExportItemsJobType ExportItemsJobType { get { return exportItemsJobType; } }
        public int TotalItemCount { get { return totalItemCount; } }
        public override string ToString()
        {
            return $"{TotalItemCount}@{this.ExportItemsJobType}";
        }
    }
}
