namespace MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;

/// <summary>
/// MIME types for the OfficeOpen XML (OOXML) formats - Word, Excel, and PowerPoint - whose links
/// can be rewritten.
/// </summary>
public static class OoxmlBinaryMimeTypes
{
    public const string Word = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
    public const string Excel = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
    public const string PowerPoint = "application/vnd.openxmlformats-officedocument.presentationml.presentation";

    /// <summary>
    /// Matching is exact and case-sensitive; a MIME type with parameters or different casing is
    /// reported as unsupported.
    /// </summary>
    public static bool IsSupported(string? mimeType) => mimeType is Word or Excel or PowerPoint;

    /// <summary>
    /// Returns null for any type other than the three above, including null input.
    /// </summary>
    public static OoxmlDocumentType? TypeOf(string? mimeType) => mimeType switch
    {
        Word => OoxmlDocumentType.Word,
        Excel => OoxmlDocumentType.Excel,
        PowerPoint => OoxmlDocumentType.PowerPoint,
        _ => null,
    };
}
