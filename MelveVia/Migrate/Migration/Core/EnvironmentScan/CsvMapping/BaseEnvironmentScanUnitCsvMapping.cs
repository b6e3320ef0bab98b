/*
 * Defines the CsvHelper column layout shared by every scan-unit record type. The constructor maps
 * fifteen common properties, each with a header equal to its property name and a fixed position. A
 * counter hands out the positions, so subclasses call this constructor first and then append their
 * own columns after the last common one.
 */
using CsvHelper.Configuration;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;

public class BaseEnvironmentScanUnitCsvMapping<T> : ClassMap<T> where T : BaseEnvironmentScanUnit {
    /// <summary>
    /// Next free column position. Each Index(ColumnIndex++) passes the current value and then bumps
    /// it, so Owner gets 0 and SourcePlatform gets 14, leaving 15 for the first subclass column.
    /// </summary>
    protected int ColumnIndex { get; set; } = 0;

    public BaseEnvironmentScanUnitCsvMapping() {
        // The order of these calls is the column order. Moving or inserting one shifts every later
        // index, including those in subclasses.
        Map(x => x.Owner).Name(nameof(BaseEnvironmentScanUnit.Owner)).Index(ColumnIndex++);
        Map(x => x.Id).Name(nameof(BaseEnvironmentScanUnit.Id)).Index(ColumnIndex++);
        Map(x => x.Size).Name(nameof(BaseEnvironmentScanUnit.Size)).Index(ColumnIndex++);
        Map(x => x.Name).Name(nameof(BaseEnvironmentScanUnit.Name)).Index(ColumnIndex++);
        Map(x => x.IsFolder).Name(nameof(BaseEnvironmentScanUnit.IsFolder)).Index(ColumnIndex++);
        Map(x => x.MimeType).Name(nameof(BaseEnvironmentScanUnit.MimeType)).Index(ColumnIndex++);
        Map(x => x.SharedExternally).Name(nameof(BaseEnvironmentScanUnit.SharedExternally)).Index(ColumnIndex++);
        Map(x => x.Path).Name(nameof(BaseEnvironmentScanUnit.Path)).Index(ColumnIndex++);
        Map(x => x.PathDepth).Name(nameof(BaseEnvironmentScanUnit.PathDepth)).Index(ColumnIndex++);
        Map(x => x.ParentId).Name(nameof(BaseEnvironmentScanUnit.ParentId)).Index(ColumnIndex++);
        Map(x => x.Limitations).Name(nameof(BaseEnvironmentScanUnit.Limitations)).Index(ColumnIndex++);
        Map(x => x.LimitationsReason).Name(nameof(BaseEnvironmentScanUnit.LimitationsReason)).Index(ColumnIndex++);
        Map(x => x.DateCreated).Name(nameof(BaseEnvironmentScanUnit.DateCreated)).Index(ColumnIndex++);
        Map(x => x.DateModified).Name(nameof(BaseEnvironmentScanUnit.DateModified)).Index(ColumnIndex++);
        Map(x => x.SourcePlatform).Name(nameof(BaseEnvironmentScanUnit.SourcePlatform)).Index(ColumnIndex++);
    }
}
