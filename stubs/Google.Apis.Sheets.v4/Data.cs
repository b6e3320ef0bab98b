// Stands in for the data classes of the Sheets API v4 client (package Google.Apis.Sheets.v4), which no registry serves:
// only the members that the callers use, written from those calls.
using Google.Apis.Requests;

namespace Google.Apis.Sheets.v4.Data;

public class Spreadsheet : IDirectResponseSchema
{
    public virtual string SpreadsheetId { get; set; }

    public virtual IList<Sheet> Sheets { get; set; }

    public virtual string ETag { get; set; }
}

public class Sheet : IDirectResponseSchema
{
    public virtual SheetProperties Properties { get; set; }

    public virtual IList<GridData> Data { get; set; }

    public virtual string ETag { get; set; }
}

public class SheetProperties : IDirectResponseSchema
{
    public virtual int? SheetId { get; set; }

    public virtual string Title { get; set; }

    public virtual string ETag { get; set; }
}

public class GridData : IDirectResponseSchema
{
    public virtual int? StartRow { get; set; }

    public virtual int? StartColumn { get; set; }

    public virtual IList<RowData> RowData { get; set; }

    public virtual string ETag { get; set; }
}

public class RowData : IDirectResponseSchema
{
    public virtual IList<CellData> Values { get; set; }

    public virtual string ETag { get; set; }
}

public class CellData : IDirectResponseSchema
{
    public virtual string FormattedValue { get; set; }

    public virtual ExtendedValue UserEnteredValue { get; set; }

    public virtual CellFormat UserEnteredFormat { get; set; }

    public virtual IList<TextFormatRun> TextFormatRuns { get; set; }

    public virtual string Hyperlink { get; set; }

    public virtual CellFormat EffectiveFormat { get; set; }

    public virtual IList<ChipRun> ChipRuns { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Unlike the library's ExtendedValue, this one has no NumberValue or BoolValue. So the numberValue
/// that SheetsApi writes for a plain number cell has no property to land in, and such a cell
/// carries its number only in FormattedValue.
/// </summary>
public class ExtendedValue : IDirectResponseSchema
{
    public virtual string StringValue { get; set; }

    public virtual string FormulaValue { get; set; }

    public virtual string ETag { get; set; }
}

public class CellFormat : IDirectResponseSchema
{
    public virtual TextFormat TextFormat { get; set; }

    public virtual string ETag { get; set; }
}

public class TextFormat : IDirectResponseSchema
{
    public virtual Link Link { get; set; }

    public virtual string ETag { get; set; }
}

public class Link : IDirectResponseSchema
{
    public virtual string Uri { get; set; }

    public virtual string ETag { get; set; }
}

public class ChipRun : IDirectResponseSchema
{
    public virtual int? StartIndex { get; set; }

    public virtual Chip Chip { get; set; }

    public virtual string ETag { get; set; }
}

public class Chip : IDirectResponseSchema
{
    public virtual RichLinkProperties RichLinkProperties { get; set; }

    public virtual string ETag { get; set; }
}

public class RichLinkProperties : IDirectResponseSchema
{
    public virtual string Uri { get; set; }

    public virtual string MimeType { get; set; }

    public virtual string ETag { get; set; }
}

public class TextFormatRun : IDirectResponseSchema
{
    public virtual int? StartIndex { get; set; }

    public virtual TextFormat Format { get; set; }

    public virtual string ETag { get; set; }
}

public class Request : IDirectResponseSchema
{
    public virtual UpdateCellsRequest UpdateCells { get; set; }

    public virtual string ETag { get; set; }
}

public class UpdateCellsRequest : IDirectResponseSchema
{
    public virtual IList<RowData> Rows { get; set; }

    public virtual GridCoordinate Start { get; set; }

    public virtual string Fields { get; set; }

    public virtual string ETag { get; set; }
}

public class GridCoordinate : IDirectResponseSchema
{
    public virtual int? SheetId { get; set; }

    public virtual int? RowIndex { get; set; }

    public virtual int? ColumnIndex { get; set; }

    public virtual string ETag { get; set; }
}

public class BatchUpdateSpreadsheetRequest : IDirectResponseSchema
{
    public virtual IList<Request> Requests { get; set; }

    public virtual string ETag { get; set; }
}

public class BatchUpdateSpreadsheetResponse : IDirectResponseSchema
{
    public virtual string SpreadsheetId { get; set; }

    public virtual string ETag { get; set; }
}
