namespace MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;

/// <summary>
/// Types of OOXML documents supported.
/// </summary>
public enum OoxmlDocumentType
{
    /// <summary>Word document (.docx).</summary>
    Word,

    /// <summary>Excel spreadsheet (.xlsx).</summary>
    Excel,

    /// <summary>PowerPoint presentation (.pptx).</summary>
    PowerPoint
}
