/*
 * Extends the shared scan-unit column layout with thirteen columns for Box records. They cover
 * collaborator roles, limited-access fields, member and role counts, and the restriction type. The
 * base constructor runs first and leaves ColumnIndex at 15, so these columns take positions 15
 * through 27 in the order written.
 */
using CsvHelper.Configuration;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;

public class BoxEnvironmentScanUnitCsvMapping : BaseEnvironmentScanUnitCsvMapping<BoxEnvironmentScanUnit> {
    public BoxEnvironmentScanUnitCsvMapping() : base() {
        // CoOwner lands at 15 because base() has already used 0 to 14. Header text comes from
        // nameof, so renaming the property renames the column.
        Map(x => x.CoOwner).Name(nameof(BoxEnvironmentScanUnit.CoOwner)).Index(ColumnIndex++);
        Map(x => x.Editor).Name(nameof(BoxEnvironmentScanUnit.Editor)).Index(ColumnIndex++);
        Map(x => x.ViewerUploader).Name(nameof(BoxEnvironmentScanUnit.ViewerUploader)).Index(ColumnIndex++);
        Map(x => x.PreviewerUploader).Name(nameof(BoxEnvironmentScanUnit.PreviewerUploader)).Index(ColumnIndex++);
        Map(x => x.Viewer).Name(nameof(BoxEnvironmentScanUnit.Viewer)).Index(ColumnIndex++);
        Map(x => x.Previewer).Name(nameof(BoxEnvironmentScanUnit.Previewer)).Index(ColumnIndex++);
        Map(x => x.Uploader).Name(nameof(BoxEnvironmentScanUnit.Uploader)).Index(ColumnIndex++);
        Map(x => x.RequiresLimitedAccess).Name(nameof(BoxEnvironmentScanUnit.RequiresLimitedAccess)).Index(ColumnIndex++);
        Map(x => x.LimitedAccessReason).Name(nameof(BoxEnvironmentScanUnit.LimitedAccessReason)).Index(ColumnIndex++);
        Map(x => x.UniqueCollaboratorsCount).Name(nameof(BoxEnvironmentScanUnit.UniqueCollaboratorsCount)).Index(ColumnIndex++);
        Map(x => x.RemovedMembersCount).Name(nameof(BoxEnvironmentScanUnit.RemovedMembersCount)).Index(ColumnIndex++);
        Map(x => x.DowngradedRolesCount).Name(nameof(BoxEnvironmentScanUnit.DowngradedRolesCount)).Index(ColumnIndex++);
        // RestrictionType is last, at index 27.
        Map(x => x.RestrictionType).Name(nameof(BoxEnvironmentScanUnit.RestrictionType)).Index(ColumnIndex++);
    }
}
