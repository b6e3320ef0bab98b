using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

/// <summary>
/// Counts of cells with content and of the link categories found while scanning a sheet.
/// </summary>
public sealed class SheetScanCategories
{
  /// <summary>
  /// These are plain counts with no checks, so the caller is responsible for keeping them
  /// consistent. For example, MappedUrls is expected to be no more than GoogleDriveUrls.
  /// </summary>
  public SheetScanCategories(
    int totalCellsWithContent,
    int hyperlinkFormulas,
    int richTextLinks,
    int plainUrls,
    int googleDriveUrls,
    int mappedUrls)
  {
    TotalCellsWithContent = totalCellsWithContent;
    HyperlinkFormulas = hyperlinkFormulas;
    RichTextLinks = richTextLinks;
    PlainUrls = plainUrls;
    GoogleDriveUrls = googleDriveUrls;
    MappedUrls = mappedUrls;
  }

  public int TotalCellsWithContent { get; }

  public int HyperlinkFormulas { get; }

  public int RichTextLinks { get; }

  public int PlainUrls { get; }

  public int GoogleDriveUrls { get; }

  public int MappedUrls { get; }
}
