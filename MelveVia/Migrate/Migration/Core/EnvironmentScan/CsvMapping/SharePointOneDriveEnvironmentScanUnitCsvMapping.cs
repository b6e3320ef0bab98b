/*
 * Maps the properties of a SharePoint/OneDrive scan unit to CSV columns, each with a header name
 * and a position taken from ColumnIndex. Numbering carries on from whatever value ColumnIndex
 * holds when this constructor starts, so the order of the Map calls below sets the column order.
 */
using System.Linq;
using System.Linq.Expressions;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;

public class SharePointOneDriveEnvironmentScanUnitCsvMapping : BaseEnvironmentScanUnitCsvMapping<SharePointOneDriveEnvironmentScanUnit>
{
    public SharePointOneDriveEnvironmentScanUnitCsvMapping()
    {
        // The post-increment gives this column the current ColumnIndex and then advances it. If
        // ColumnIndex is 5 on entry, Unique Permissions is column 5 and Restriction Type is column
        // 18. Inserting or moving a line shifts every column below it.
        Map(x => x.Inheritance).Name("Unique Permissions").Index(ColumnIndex++);
        Map(x => x.Library).Name("Library").Index(ColumnIndex++);
        Map(x => x.IsCheckedOut).Name("Checked Out").Index(ColumnIndex++);
        Map(x => x.FullControl).Name("Full Control").Index(ColumnIndex++);
        Map(x => x.Design).Name("Design").Index(ColumnIndex++);
        Map(x => x.Edit).Name("Edit").Index(ColumnIndex++);
        Map(x => x.Contribute).Name("Contribute").Index(ColumnIndex++);
        Map(x => x.Read).Name("Read Permissions").Index(ColumnIndex++);
        Map(x => x.Viewer).Name("Viewer").Index(ColumnIndex++);
        Map(x => x.RequiresLimitedAccess).Name("Requires Limited Access").Index(ColumnIndex++);
        Map(x => x.LimitedAccessReason).Name("Limited Access Reason").Index(ColumnIndex++);
        Map(x => x.RemovedMembersCount).Name("Removed Members Count").Index(ColumnIndex++);
        Map(x => x.DowngradedRolesCount).Name("Downgraded Roles Count").Index(ColumnIndex++);
        Map(x => x.RestrictionType).Name("Restriction Type").Index(ColumnIndex++);
    }
}
