/*
 * Rewrites Google links in an XLSX package opened for editing on the caller's stream and collects
 * every change in one LinkUpdateResult. Worksheets are visited twice. The first pass covers
 * hyperlink relationships, formulas and inline strings. After the workbook-wide shared strings,
 * defined names and external workbook links, a second pass covers drawing hyperlinks, legacy
 * comments and threaded comments. Every target goes through the shared helpers with the same
 * scanner and provider, and the package is saved only after all parts are done.
 */
using MelveVia.Migrate.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Office2019.Excel.ThreadedComments;
using DocumentFormat.OpenXml.Packaging;
using Text = DocumentFormat.OpenXml.Spreadsheet.Text;

namespace MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;

/// <summary>
/// Rewrites Google URLs inside an XLSX workbook: worksheet hyperlink relationships, cell formulas,
/// inline and shared strings, defined names, external workbook relationships, drawing hyperlink
/// relationships, and legacy and threaded comments.
/// </summary>
public sealed class OoxmlExcelRewriter
{
    private readonly ILinkMappingProvider provider;
    private readonly ILinkUrlScanner scanner;

    public OoxmlExcelRewriter(ILinkUrlScanner scanner, ILinkMappingProvider provider)
    {
        ThrowIf.Argument.IsNull(scanner);
        ThrowIf.Argument.IsNull(provider);
        this.scanner = scanner;
        this.provider = provider;
    }

    /// <summary>Rewrites URLs in the workbook stream in place and saves.</summary>
    public LinkUpdateResult Process(Stream documentStream)
    {
        return ProcessCore(documentStream);
    }

    private LinkUpdateResult ProcessCore(Stream documentStream)
    {
        ThrowIf.Argument.IsNull(documentStream);
        var result = new LinkUpdateResult();

        // The package is opened editable on the caller's stream, and the using disposes it after
        // Save. A package without a workbook part returns an empty result and is never saved.
        using var spreadsheet = SpreadsheetDocument.Open(documentStream, true);
        var workbookPart = spreadsheet.WorkbookPart;
        if (workbookPart is null)
        {
            return result;
        }

        foreach (var worksheetPart in workbookPart.WorksheetParts)
        {
            OoxmlRewriteHelpers.RewriteHyperlinkRelationships(worksheetPart, scanner, provider, result);

            if (worksheetPart.Worksheet is not null)
            {
                foreach (var formula in worksheetPart.Worksheet.Descendants<CellFormula>())
                {
                    // Empty formulas are skipped. A non-null result from
                    // TryRewriteHyperlinkFormula is written back only when it differs ordinally
                    // from the original. A null result sends the formula through the general text
                    // rewrite instead, and any non-null result from that is written.
                    var original = formula.Text;
                    if (string.IsNullOrEmpty(original)) continue;
                    var rewritten = OoxmlRewriteHelpers.TryRewriteHyperlinkFormula(original, scanner, provider, result);
                    if (rewritten is not null)
                    {
                        if (!string.Equals(rewritten, original, StringComparison.Ordinal)) formula.Text = rewritten;
                    }
                    else
                    {
                        var textRewritten = OoxmlRewriteHelpers.TryRewriteText(original, scanner, provider, result);
                        if (textRewritten is not null) formula.Text = textRewritten;
                    }
                }

                // Only Text elements inside InlineString cells are handled here. Cells that point
                // into the shared string table are covered by processing that table once, below.
                OoxmlRewriteHelpers.RewriteTextElements(
                    worksheetPart.Worksheet.Descendants<InlineString>().SelectMany(inlineString => inlineString.Descendants<Text>()),
                    text => text.Text,
                    (text, value) => text.Text = value,
                    scanner,
                    provider,
                    result);
            }
        }

        if (workbookPart.SharedStringTablePart?.SharedStringTable is not null)
        {
            OoxmlRewriteHelpers.RewriteTextElements(
                workbookPart.SharedStringTablePart.SharedStringTable.Descendants<Text>(),
                text => text.Text,
                (text, value) => text.Text = value,
                scanner,
                provider,
                result);
        }

        // Each defined name's Text goes through the same text rewrite as cell strings.
        if (workbookPart.Workbook?.DefinedNames is not null)
        {
            OoxmlRewriteHelpers.RewriteTextElements(
                workbookPart.Workbook.DefinedNames.Elements<DefinedName>(),
                element => element.Text,
                (element, value) => element.Text = value,
                scanner,
                provider,
                result);
        }

        // External workbook parts are rewritten through their relationship targets, not through
        // element text.
        foreach (var externalWorkbookPart in workbookPart.ExternalWorkbookParts)
        {
            OoxmlRewriteHelpers.RewriteExternalRelationships(externalWorkbookPart, scanner, provider, result);
        }

        // Second pass over the same worksheets, for parts that hang off each sheet. For a
        // DrawingsPart only its hyperlink relationships are rewritten, not shape text.
        foreach (var worksheetPart in workbookPart.WorksheetParts)
        {
            if (worksheetPart.DrawingsPart is not null)
            {
                OoxmlRewriteHelpers.RewriteHyperlinkRelationships(worksheetPart.DrawingsPart, scanner, provider, result);
            }

            if (worksheetPart.WorksheetCommentsPart?.Comments is not null)
            {
                OoxmlRewriteHelpers.RewriteTextElements(
                    worksheetPart.WorksheetCommentsPart.Comments.Descendants<Text>(),
                    text => text.Text,
                    (text, value) => text.Text = value,
                    scanner,
                    provider,
                    result);
            }

            foreach (var threadedCommentsPart in worksheetPart.WorksheetThreadedCommentsParts)
            {
                // A threaded comments part without a root element is skipped.
                if (threadedCommentsPart.ThreadedComments is null) continue;

                OoxmlRewriteHelpers.RewriteTextElements(
                    threadedCommentsPart.ThreadedComments.Descendants<ThreadedCommentText>(),
                    text => text.Text,
                    (text, value) => text.Text = value,
                    scanner,
                    provider,
                    result);
            }
        }

        // Save runs even when nothing changed and writes all edits back into documentStream.
        spreadsheet.Save();
        return result;
    }
}
