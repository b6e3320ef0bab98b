using System.IO;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;

/// <summary>
/// Rewrites Google Drive URLs within the parts of a Word Open XML document (document body,
/// headers, footers, footnotes, endnotes, and comments). The stream opened by the caller must be
/// writable; on completion the updated package is saved.
/// </summary>
public sealed class OoxmlWordRewriter
{
  private readonly ILinkMappingProvider mappingProvider;
  private readonly ILinkUrlScanner urlScanner;

  /// <summary>
  /// Initializes a new instance.
  /// </summary>
  /// <param name="scanner">Scanner that locates Google Drive URLs.</param>
  /// <param name="provider">Mapping provider for URL substitution.</param>
  public OoxmlWordRewriter(ILinkUrlScanner scanner, ILinkMappingProvider provider)
  {
    ThrowIf.Argument.IsNull(scanner, nameof(scanner));
    ThrowIf.Argument.IsNull(provider, nameof(provider));
    urlScanner = scanner;
    mappingProvider = provider;
  }

  /// <summary>
  /// Opens the stream as a Word OOXML package, rewrites all hyperlinks, and saves the package.
  /// </summary>
  /// <param name="documentStream">Writable stream containing a .docx package. Position is not preserved.</param>
  /// <returns>The populated link-update result.</returns>
  public LinkUpdateResult Process(Stream documentStream)
  {
    ThrowIf.Argument.IsNull(documentStream, nameof(documentStream));

    var result = new LinkUpdateResult();

    using WordprocessingDocument wordDocument = WordprocessingDocument.Open(documentStream, isEditable: true);
    MainDocumentPart? mainPart = wordDocument.MainDocumentPart;
    if (mainPart is null)
    {
      return result;
    }

    // Relationship-based rewrites: every part that owns a hyperlink relationship table.
    OoxmlRewriteHelpers.RewriteHyperlinkRelationships(mainPart, urlScanner, mappingProvider, result);

    // Relationship rewrites run for each part separately because every part owns its own
    // relationship table. r:ids in a header resolve only against that header's relationships.
    foreach (HeaderPart headerPart in mainPart.HeaderParts)
    {
      OoxmlRewriteHelpers.RewriteHyperlinkRelationships(headerPart, urlScanner, mappingProvider, result);
    }

    foreach (FooterPart footerPart in mainPart.FooterParts)
    {
      OoxmlRewriteHelpers.RewriteHyperlinkRelationships(footerPart, urlScanner, mappingProvider, result);
    }

    if (mainPart.FootnotesPart is not null)
    {
      OoxmlRewriteHelpers.RewriteHyperlinkRelationships(mainPart.FootnotesPart, urlScanner, mappingProvider, result);
    }

    if (mainPart.EndnotesPart is not null)
    {
      OoxmlRewriteHelpers.RewriteHyperlinkRelationships(mainPart.EndnotesPart, urlScanner, mappingProvider, result);
    }

    if (mainPart.WordprocessingCommentsPart is not null)
    {
      OoxmlRewriteHelpers.RewriteHyperlinkRelationships(mainPart.WordprocessingCommentsPart, urlScanner, mappingProvider, result);
    }

    // Text-based rewrites: Google Drive URLs embedded directly as text.
    if (mainPart.Document is not null)
    {
      // Field codes such as HYPERLINK "url" hold their URL as instruction text outside the
      // relationship table. They are rewritten separately from the visible Text runs.
      OoxmlRewriteHelpers.RewriteTextElements(
        mainPart.Document.Descendants<FieldCode>(),
        fieldCode => fieldCode.Text,
        (fieldCode, text) => fieldCode.Text = text,
        urlScanner, mappingProvider, result);

      // A URL split across several Text runs is not matched, because each run is rewritten on its
      // own.
      RewriteTextElementGroup(mainPart.Document.Descendants<Text>(), result);
    }

    foreach (HeaderPart headerPart in mainPart.HeaderParts)
    {
      if (headerPart.Header is not null)
      {
        RewriteTextElementGroup(headerPart.Header.Descendants<Text>(), result);
      }
    }

    foreach (FooterPart footerPart in mainPart.FooterParts)
    {
      if (footerPart.Footer is not null)
      {
        RewriteTextElementGroup(footerPart.Footer.Descendants<Text>(), result);
      }
    }

    if (mainPart.FootnotesPart?.Footnotes is not null)
    {
      RewriteTextElementGroup(mainPart.FootnotesPart.Footnotes.Descendants<Text>(), result);
    }

    if (mainPart.EndnotesPart?.Endnotes is not null)
    {
      RewriteTextElementGroup(mainPart.EndnotesPart.Endnotes.Descendants<Text>(), result);
    }

    if (mainPart.WordprocessingCommentsPart?.Comments is not null)
    {
      RewriteTextElementGroup(mainPart.WordprocessingCommentsPart.Comments.Descendants<Text>(), result);
    }

    // External relationships (e.g. linked images or external OLE objects referencing Drive).
    OoxmlRewriteHelpers.RewriteExternalRelationships(mainPart, urlScanner, mappingProvider, result);

    // Save must run before the document is disposed so the edits reach the caller's stream. The
    // early return for a missing main part skips it.
    wordDocument.Save();
    return result;
  }

  private void RewriteTextElementGroup(System.Collections.Generic.IEnumerable<Text> textElements, LinkUpdateResult result)
  {
    OoxmlRewriteHelpers.RewriteTextElements(
      textElements,
      element => element.Text,
      (element, text) => element.Text = text,
      urlScanner,
      mappingProvider,
      result);
  }
}
