// Stands in for the data classes of the Forms API client (package Google.Apis.Forms.v1), which no registry serves:
// only the members that the callers use, written from those calls.
using Google.Apis.Requests;

namespace Google.Apis.Forms.v1.Data;

public class Form : IDirectResponseSchema
{
    public virtual string FormId { get; set; }

    public virtual Info Info { get; set; }

    public virtual IList<Item> Items { get; set; }

    public virtual string ETag { get; set; }
}

public class Info : IDirectResponseSchema
{
    public virtual string Title { get; set; }

    public virtual string DocumentTitle { get; set; }

    public virtual string Description { get; set; }

    public virtual string ETag { get; set; }
}

public class Item : IDirectResponseSchema
{
    public virtual string Title { get; set; }

    public virtual string Description { get; set; }

    public virtual QuestionItem QuestionItem { get; set; }

    public virtual QuestionGroupItem QuestionGroupItem { get; set; }

    public virtual ImageItem ImageItem { get; set; }

    public virtual VideoItem VideoItem { get; set; }

    public virtual TextItem TextItem { get; set; }

    public virtual PageBreakItem PageBreakItem { get; set; }

    public virtual string ETag { get; set; }
}

public class QuestionItem : IDirectResponseSchema
{
    public virtual Question Question { get; set; }

    public virtual Image Image { get; set; }

    public virtual string ETag { get; set; }
}

public class Question : IDirectResponseSchema
{
    public virtual string QuestionId { get; set; }

    public virtual ChoiceQuestion ChoiceQuestion { get; set; }

    public virtual ScaleQuestion ScaleQuestion { get; set; }

    public virtual TextQuestion TextQuestion { get; set; }

    public virtual DateQuestion DateQuestion { get; set; }

    public virtual TimeQuestion TimeQuestion { get; set; }

    public virtual FileUploadQuestion FileUploadQuestion { get; set; }

    public virtual RowQuestion RowQuestion { get; set; }

    public virtual string ETag { get; set; }
}

public class ChoiceQuestion : IDirectResponseSchema
{
    public virtual string Type { get; set; }

    public virtual IList<Option> Options { get; set; }

    public virtual string ETag { get; set; }
}

public class Option : IDirectResponseSchema
{
    public virtual string Value { get; set; }

    public virtual bool? IsOther { get; set; }

    public virtual string ETag { get; set; }
}

public class ScaleQuestion : IDirectResponseSchema
{
    public virtual int? Low { get; set; }

    public virtual int? High { get; set; }

    public virtual string LowLabel { get; set; }

    public virtual string HighLabel { get; set; }

    public virtual string ETag { get; set; }
}

public class TextQuestion : IDirectResponseSchema
{
    public virtual bool? Paragraph { get; set; }

    public virtual string ETag { get; set; }
}

public class DateQuestion : IDirectResponseSchema
{
    public virtual string ETag { get; set; }
}

public class TimeQuestion : IDirectResponseSchema
{
    public virtual string ETag { get; set; }
}

public class FileUploadQuestion : IDirectResponseSchema
{
    public virtual string FolderId { get; set; }

    public virtual string ETag { get; set; }
}

public class RowQuestion : IDirectResponseSchema
{
    public virtual string Title { get; set; }

    public virtual string ETag { get; set; }
}

public class QuestionGroupItem : IDirectResponseSchema
{
    public virtual IList<Question> Questions { get; set; }

    public virtual Grid Grid { get; set; }

    public virtual string ETag { get; set; }
}

public class Grid : IDirectResponseSchema
{
    public virtual ChoiceQuestion Columns { get; set; }

    public virtual string ETag { get; set; }
}

public class ImageItem : IDirectResponseSchema
{
    public virtual Image Image { get; set; }

    public virtual string ETag { get; set; }
}

public class Image : IDirectResponseSchema
{
    public virtual string ContentUri { get; set; }

    public virtual string AltText { get; set; }

    public virtual MediaProperties Properties { get; set; }

    public virtual string ETag { get; set; }
}

public class MediaProperties : IDirectResponseSchema
{
    public virtual int? Width { get; set; }

    public virtual string ETag { get; set; }
}

public class VideoItem : IDirectResponseSchema
{
    public virtual Video Video { get; set; }

    public virtual string ETag { get; set; }
}

public class Video : IDirectResponseSchema
{
    public virtual string YoutubeUri { get; set; }

    public virtual MediaProperties Properties { get; set; }

    public virtual string ETag { get; set; }
}

public class TextItem : IDirectResponseSchema
{
    public virtual string ETag { get; set; }
}

public class PageBreakItem : IDirectResponseSchema
{
    public virtual string ETag { get; set; }
}

public class ListFormResponsesResponse : IDirectResponseSchema
{
    public virtual IList<FormResponse> Responses { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class FormResponse : IDirectResponseSchema
{
    public virtual string RespondentEmail { get; set; }

    /// <summary>
    /// Both times bind straight to DateTimeOffset here. The library keeps them in CreateTimeRaw and
    /// LastSubmittedTimeRaw strings and derives these properties from those.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("createTime")]
    public virtual DateTimeOffset? CreateTimeDateTimeOffset { get; set; }

    [Newtonsoft.Json.JsonProperty("lastSubmittedTime")]
    public virtual DateTimeOffset? LastSubmittedTimeDateTimeOffset { get; set; }

    public virtual IDictionary<string,Answer> Answers { get; set; }

    public virtual string ETag { get; set; }
}

public class Answer : IDirectResponseSchema
{
    public virtual string QuestionId { get; set; }

    public virtual TextAnswers TextAnswers { get; set; }

    public virtual FileUploadAnswers FileUploadAnswers { get; set; }

    public virtual string ETag { get; set; }
}

public class TextAnswers : IDirectResponseSchema
{
    public virtual IList<TextAnswer> Answers { get; set; }

    public virtual string ETag { get; set; }
}

public class TextAnswer : IDirectResponseSchema
{
    public virtual string Value { get; set; }

    public virtual string ETag { get; set; }
}

public class FileUploadAnswers : IDirectResponseSchema
{
    public virtual IList<FileUploadAnswer> Answers { get; set; }

    public virtual string ETag { get; set; }
}

public class FileUploadAnswer : IDirectResponseSchema
{
    public virtual string FileId { get; set; }

    public virtual string FileName { get; set; }

    public virtual string MimeType { get; set; }

    public virtual string ETag { get; set; }
}
