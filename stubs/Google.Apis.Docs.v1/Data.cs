// Stands in for the data classes of the Docs API client (package Google.Apis.Docs.v1), which no registry serves:
// only the members that the callers use, written from those calls.
using Google.Apis.Requests;

namespace Google.Apis.Docs.v1.Data;

public class Document : IDirectResponseSchema
{
    public virtual string DocumentId { get; set; }

    public virtual string Title { get; set; }

    public virtual Body Body { get; set; }

    public virtual IDictionary<string,Header> Headers { get; set; }

    public virtual IDictionary<string,Footer> Footers { get; set; }

    public virtual IDictionary<string,Footnote> Footnotes { get; set; }

    public virtual IList<Tab> Tabs { get; set; }

    public virtual string ETag { get; set; }
}

public class Tab : IDirectResponseSchema
{
    public virtual TabProperties TabProperties { get; set; }

    public virtual DocumentTab DocumentTab { get; set; }

    public virtual IList<Tab> ChildTabs { get; set; }

    public virtual string ETag { get; set; }
}

public class TabProperties : IDirectResponseSchema
{
    public virtual string TabId { get; set; }

    public virtual string Title { get; set; }

    public virtual string ETag { get; set; }
}

public class DocumentTab : IDirectResponseSchema
{
    public virtual Body Body { get; set; }

    public virtual IDictionary<string,Header> Headers { get; set; }

    public virtual IDictionary<string,Footer> Footers { get; set; }

    public virtual IDictionary<string,Footnote> Footnotes { get; set; }

    public virtual string ETag { get; set; }
}

public class Body : IDirectResponseSchema
{
    public virtual IList<StructuralElement> Content { get; set; }

    public virtual string ETag { get; set; }
}

public class Header : IDirectResponseSchema
{
    public virtual IList<StructuralElement> Content { get; set; }

    public virtual string ETag { get; set; }
}

public class Footer : IDirectResponseSchema
{
    public virtual IList<StructuralElement> Content { get; set; }

    public virtual string ETag { get; set; }
}

public class Footnote : IDirectResponseSchema
{
    public virtual IList<StructuralElement> Content { get; set; }

    public virtual string ETag { get; set; }
}

public class StructuralElement : IDirectResponseSchema
{
    /// <summary>
    /// The client library's StructuralElement also has an EndIndex; this one does not, so the
    /// endIndex that the local Docs API writes on each paragraph is lost on reading, and only the
    /// start index is left.
    /// </summary>
    public virtual int? StartIndex { get; set; }

    public virtual Paragraph Paragraph { get; set; }

    public virtual Table Table { get; set; }

    public virtual string ETag { get; set; }
}

public class Paragraph : IDirectResponseSchema
{
    public virtual IList<ParagraphElement> Elements { get; set; }

    public virtual string ETag { get; set; }
}

public class ParagraphElement : IDirectResponseSchema
{
    public virtual int? StartIndex { get; set; }

    public virtual int? EndIndex { get; set; }

    public virtual TextRun TextRun { get; set; }

    public virtual string ETag { get; set; }
}

public class TextRun : IDirectResponseSchema
{
    public virtual string Content { get; set; }

    public virtual TextStyle TextStyle { get; set; }

    public virtual string ETag { get; set; }
}

public class TextStyle : IDirectResponseSchema
{
    public virtual Link Link { get; set; }

    public virtual string ETag { get; set; }
}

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
    public virtual IList<StructuralElement> Content { get; set; }

    public virtual string ETag { get; set; }
}

public class Request : IDirectResponseSchema
{
    public virtual ReplaceAllTextRequest ReplaceAllText { get; set; }

    public virtual DeleteContentRangeRequest DeleteContentRange { get; set; }

    public virtual InsertTextRequest InsertText { get; set; }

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

public class DeleteContentRangeRequest : IDirectResponseSchema
{
    public virtual Range Range { get; set; }

    public virtual string ETag { get; set; }
}

public class InsertTextRequest : IDirectResponseSchema
{
    public virtual Location Location { get; set; }

    public virtual string Text { get; set; }

    public virtual string ETag { get; set; }
}

public class UpdateTextStyleRequest : IDirectResponseSchema
{
    public virtual Range Range { get; set; }

    public virtual TextStyle TextStyle { get; set; }

    public virtual string Fields { get; set; }

    public virtual string ETag { get; set; }
}

public class Range : IDirectResponseSchema
{
    public virtual int? StartIndex { get; set; }

    public virtual int? EndIndex { get; set; }

    public virtual string SegmentId { get; set; }

    public virtual string TabId { get; set; }

    public virtual string ETag { get; set; }
}

public class Location : IDirectResponseSchema
{
    public virtual int? Index { get; set; }

    public virtual string SegmentId { get; set; }

    public virtual string TabId { get; set; }

    public virtual string ETag { get; set; }
}

public class BatchUpdateDocumentRequest : IDirectResponseSchema
{
    public virtual IList<Request> Requests { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// The client library's response also has a DocumentId, which the local API sends but this class
/// drops on reading.
/// </summary>
public class BatchUpdateDocumentResponse : IDirectResponseSchema
{
    public virtual IList<Response> Replies { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// This class is empty here. The client library's Response carries one reply per request kind, such
/// as ReplaceAllText with its OccurrencesChanged count, so the counts that the local API returns
/// are dropped on reading.
/// </summary>
public class Response : IDirectResponseSchema
{
    public virtual string ETag { get; set; }
}
