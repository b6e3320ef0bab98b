// Stands in for the data classes of the Slides API client (package Google.Apis.Slides.v1), which no registry serves:
// only the members that the callers use, written from those calls.
using Google.Apis.Requests;

namespace Google.Apis.Slides.v1.Data;

/// <summary>
/// Has no Title, PageSize, Locale, RevisionId or NotesMaster, which the client library's
/// Presentation carries.
/// </summary>
public class Presentation : IDirectResponseSchema
{
    public virtual string PresentationId { get; set; }

    public virtual IList<Page> Slides { get; set; }

    public virtual IList<Page> Layouts { get; set; }

    public virtual IList<Page> Masters { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Has no PageType or PageProperties, unlike the client library's Page.
/// </summary>
public class Page : IDirectResponseSchema
{
    public virtual string ObjectId { get; set; }

    public virtual IList<PageElement> PageElements { get; set; }

    public virtual SlideProperties SlideProperties { get; set; }

    public virtual string ETag { get; set; }
}

public class SlideProperties : IDirectResponseSchema
{
    public virtual Page NotesPage { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Has no Size, Transform, Title, Description or Video, which the client library's PageElement has.
/// </summary>
public class PageElement : IDirectResponseSchema
{
    public virtual string ObjectId { get; set; }

    public virtual Group ElementGroup { get; set; }

    public virtual Shape Shape { get; set; }

    public virtual Table Table { get; set; }

    public virtual Image Image { get; set; }

    public virtual Line Line { get; set; }

    public virtual string ETag { get; set; }
}

public class Group : IDirectResponseSchema
{
    public virtual IList<PageElement> Children { get; set; }

    public virtual string ETag { get; set; }
}

public class Shape : IDirectResponseSchema
{
    public virtual TextContent Text { get; set; }

    public virtual ShapeProperties ShapeProperties { get; set; }

    public virtual string ETag { get; set; }
}

public class TextContent : IDirectResponseSchema
{
    public virtual IList<TextElement> TextElements { get; set; }

    public virtual string ETag { get; set; }
}

public class TextElement : IDirectResponseSchema
{
    public virtual int? StartIndex { get; set; }

    public virtual int? EndIndex { get; set; }

    public virtual TextRun TextRun { get; set; }

    public virtual string ETag { get; set; }
}

public class TextRun : IDirectResponseSchema
{
    public virtual string Content { get; set; }

    public virtual TextStyle Style { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Holds only Link, while the client library's TextStyle also has Bold, Italic, Underline,
/// FontFamily, FontSize and the colours.
/// </summary>
public class TextStyle : IDirectResponseSchema
{
    public virtual Link Link { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Holds only Url, while the client library's Link also has PageObjectId, SlideIndex and
/// RelativeLink.
/// </summary>
public class Link : IDirectResponseSchema
{
    public virtual string Url { get; set; }

    public virtual string ETag { get; set; }
}

public class Table : IDirectResponseSchema
{
    public virtual IList<TableRow> TableRows { get; set; }

    public virtual string ETag { get; set; }
}

public class TableRow : IDirectResponseSchema
{
    public virtual IList<TableCell> TableCells { get; set; }

    public virtual string ETag { get; set; }
}

public class TableCell : IDirectResponseSchema
{
    public virtual TextContent Text { get; set; }

    public virtual TableCellLocation Location { get; set; }

    public virtual string ETag { get; set; }
}

public class TableCellLocation : IDirectResponseSchema
{
    public virtual int? RowIndex { get; set; }

    public virtual int? ColumnIndex { get; set; }

    public virtual string ETag { get; set; }
}

public class Image : IDirectResponseSchema
{
    public virtual ImageProperties ImageProperties { get; set; }

    public virtual string ETag { get; set; }
}

public class ImageProperties : IDirectResponseSchema
{
    public virtual Link Link { get; set; }

    public virtual string ETag { get; set; }
}

public class Line : IDirectResponseSchema
{
    public virtual LineProperties LineProperties { get; set; }

    public virtual string ETag { get; set; }
}

public class LineProperties : IDirectResponseSchema
{
    public virtual Link Link { get; set; }

    public virtual string ETag { get; set; }
}

public class ShapeProperties : IDirectResponseSchema
{
    public virtual Link Link { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Covers seven request kinds, while the client library's Request also has CreateSlide,
/// DeleteObject, CreateShape and the other batch requests.
/// </summary>
public class Request : IDirectResponseSchema
{
    public virtual ReplaceAllTextRequest ReplaceAllText { get; set; }

    public virtual DeleteTextRequest DeleteText { get; set; }

    public virtual InsertTextRequest InsertText { get; set; }

    public virtual UpdateShapePropertiesRequest UpdateShapeProperties { get; set; }

    public virtual UpdateImagePropertiesRequest UpdateImageProperties { get; set; }

    public virtual UpdateLinePropertiesRequest UpdateLineProperties { get; set; }

    public virtual UpdateTextStyleRequest UpdateTextStyle { get; set; }

    public virtual string ETag { get; set; }
}

public class ReplaceAllTextRequest : IDirectResponseSchema
{
    public virtual SubstringMatchCriteria ContainsText { get; set; }

    public virtual string ReplaceText { get; set; }

    public virtual string ETag { get; set; }
}

public class SubstringMatchCriteria : IDirectResponseSchema
{
    public virtual string Text { get; set; }

    public virtual bool? MatchCase { get; set; }

    public virtual string ETag { get; set; }
}

public class DeleteTextRequest : IDirectResponseSchema
{
    public virtual string ObjectId { get; set; }

    public virtual TableCellLocation CellLocation { get; set; }

    public virtual Range TextRange { get; set; }

    public virtual string ETag { get; set; }
}

public class InsertTextRequest : IDirectResponseSchema
{
    public virtual string ObjectId { get; set; }

    public virtual TableCellLocation CellLocation { get; set; }

    public virtual int? InsertionIndex { get; set; }

    public virtual string Text { get; set; }

    public virtual string ETag { get; set; }
}

public class UpdateTextStyleRequest : IDirectResponseSchema
{
    public virtual string ObjectId { get; set; }

    public virtual TableCellLocation CellLocation { get; set; }

    public virtual Range TextRange { get; set; }

    public virtual TextStyle Style { get; set; }

    public virtual string Fields { get; set; }

    public virtual string ETag { get; set; }
}

public class Range : IDirectResponseSchema
{
    public virtual string Type { get; set; }

    public virtual int? StartIndex { get; set; }

    public virtual int? EndIndex { get; set; }

    public virtual string ETag { get; set; }
}

public class UpdateShapePropertiesRequest : IDirectResponseSchema
{
    public virtual string ObjectId { get; set; }

    public virtual ShapeProperties ShapeProperties { get; set; }

    public virtual string Fields { get; set; }

    public virtual string ETag { get; set; }
}

public class UpdateImagePropertiesRequest : IDirectResponseSchema
{
    public virtual string ObjectId { get; set; }

    public virtual ImageProperties ImageProperties { get; set; }

    public virtual string Fields { get; set; }

    public virtual string ETag { get; set; }
}

public class UpdateLinePropertiesRequest : IDirectResponseSchema
{
    public virtual string ObjectId { get; set; }

    public virtual LineProperties LineProperties { get; set; }

    public virtual string Fields { get; set; }

    public virtual string ETag { get; set; }
}

public class BatchUpdatePresentationRequest : IDirectResponseSchema
{
    public virtual IList<Request> Requests { get; set; }

    public virtual string ETag { get; set; }
}

public class BatchUpdatePresentationResponse : IDirectResponseSchema
{
    public virtual IList<Response> Replies { get; set; }

    public virtual string ETag { get; set; }
}

public class Response : IDirectResponseSchema
{
    public virtual ReplaceAllTextResponse ReplaceAllText { get; set; }

    public virtual string ETag { get; set; }
}

public class ReplaceAllTextResponse : IDirectResponseSchema
{
    public virtual int? OccurrencesChanged { get; set; }

    public virtual string ETag { get; set; }
}
