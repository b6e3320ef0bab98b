/*
 * Turns the cells of one sheet into Sheets batch requests that repoint links to migrated files.
 * BuildSheetRequests walks every grid, row and cell, works out absolute coordinates, and sends
 * each non-empty cell to one handler: formula cells, cells with linked smart chips, or everything
 * else as text. The handlers share the LinkUpdateResult and bump the sheet's category counters
 * through ref parameters. They also share one per-cell set of keys, so a file linked several ways
 * in a cell is counted once.
 */
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Sheets.v4.Data;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

/// <summary>
/// The other half of GoogleSheetsLinkProcessor: the walk over a sheet's cells and the requests for
/// each kind of cell (formula, smart chips, text with a cell link or linked runs, plain text).
/// </summary>
public partial class GoogleSheetsLinkProcessor
{
    private List<Request> BuildSheetRequests(Sheet sheet, string sheetTitle, int sheetId, LinkUpdateResult result, out SheetScanCategories categories)
    {
        List<Request> requests = new();
        int cellsWithContent = 0, hyperlinkFormulas = 0, richTextLinks = 0, plainUrls = 0, googleDriveUrls = 0, mappedUrls = 0;

        // Missing data, row data or cell lists are treated as empty, so a sheet without data
        // yields no requests and all counts zero.
        foreach (GridData grid in sheet.Data ?? new List<GridData>())
        {
            IList<RowData> rows = grid.RowData ?? new List<RowData>();
            for (int r = 0; r < rows.Count; r++)
            {
                IList<CellData> cells = rows[r]?.Values ?? new List<CellData>();
                for (int c = 0; c < cells.Count; c++)
                {
                    CellData cell = cells[c];
                    // Grid data can start away from the sheet origin, so the absolute position
                    // adds the grid's start: StartRow 5 and r 2 give row 7; a missing start counts
                    // as 0.
                    int rowIndex = grid.StartRow.GetValueOrDefault() + r;
                    int colIndex = grid.StartColumn.GetValueOrDefault() + c;
                    string? formula = cell?.UserEnteredValue?.FormulaValue;
                    // The entered string wins over the displayed text, so a cell holding a number
                    // or date is scanned by its formatted value.
                    string? cellValue = cell?.UserEnteredValue?.StringValue ?? cell?.FormattedValue;
                    // Skipped: null cells, and cells with no formula, no text and no chip runs,
                    // even when they carry a cell link.
                    if (cell == null || (string.IsNullOrEmpty(formula) && string.IsNullOrEmpty(cellValue) && cell.ChipRuns == null))
                    {
                        continue;
                    }

                    cellsWithContent++;
                    // One set per cell, so a file linked several ways in the cell counts once.
                    HashSet<string> countedInCell = new(StringComparer.Ordinal);
                    // Formula first: a formula cell never reaches the chip or text handlers, while
                    // a formula value not starting with '=' falls through to them.
                    if (!string.IsNullOrEmpty(formula) && formula.StartsWith("="))
                    {
                        requests.AddRange(BuildFormulaCellRequests(formula, sheetTitle, sheetId, rowIndex, colIndex, result,
                            ref hyperlinkFormulas, ref mappedUrls, countedInCell));
                    }
                    else if (cell.ChipRuns?.Any(run => run.Chip?.RichLinkProperties?.Uri != null) == true)
                    {
                        // Taken only when at least one chip has a rich link URI; this path leaves
                        // the sheet's category counters untouched.
                        requests.AddRange(BuildChipRunRequests(cell, sheetId, rowIndex, colIndex, mappingProvider, result));
                    }
                    else
                    {
                        requests.AddRange(BuildPlainTextCellRequests(cell, cellValue ?? string.Empty, sheetTitle, sheetId, rowIndex, colIndex, result,
                            ref plainUrls, ref richTextLinks, ref googleDriveUrls, ref mappedUrls, countedInCell));
                    }
                }
            }
        }

        categories = new SheetScanCategories(cellsWithContent, hyperlinkFormulas, richTextLinks, plainUrls, googleDriveUrls, mappedUrls);
        Logger.Debug("Sheet {SheetTitle}: {Cells} cells with content, {Formulas} HYPERLINK formulas, {Rich} linked cells, {Plain} plain URLs, {Mapped} mapped",
            sheetTitle, cellsWithContent, hyperlinkFormulas, richTextLinks, plainUrls, mappedUrls);
        return requests;
    }

    /// <summary>
    /// A HYPERLINK formula gets the destination URL (its visible text kept); any other formula has
    /// the source URLs in its text replaced.
    /// </summary>
    private List<Request> BuildFormulaCellRequests(string formulaValue, string sheetTitle, int sheetId, int rowIndex, int colIndex,
        LinkUpdateResult result, ref int hyperlinkFormulas, ref int mappedUrls, HashSet<string> alreadyCountedInCell)
    {
        List<Request> requests = new();
        string? updated;
        int replaced;
        string? mimeType = null;
        if (IsHyperlinkFormula(formulaValue))
        {
            hyperlinkFormulas++;
            updated = UpdateHyperlinkFormula(formulaValue, mappingProvider, scanner, out mimeType);
            // The HYPERLINK path replaces at most one URL, so a non-null result counts as one.
            replaced = updated == null ? 0 : 1;
        }
        else
        {
            // Other formulas report how many URLs they had replaced; mimeType stays null here, so
            // RecordReplacement files them under the empty key.
            updated = UpdateFormulaUrls(formulaValue, scanner, out replaced);
        }

        // When nothing changed, nothing is written; the formula's links go to
        // RecordAlreadyUpdatedLinks with the cell's set instead.
        if (updated == null || replaced == 0 || string.Equals(updated, formulaValue, StringComparison.Ordinal))
        {
            RecordAlreadyUpdatedLinks(formulaValue, result, alreadyCountedInCell);
            return requests;
        }

        mappedUrls += replaced;
        // Each replaced URL counts once as scanned, found, matched and replaced: two replaced URLs
        // add 2 to each counter and 2 under the mime-type key.
        for (int i = 0; i < replaced; i++)
        {
            result.TotalLinksScanned++;
            result.GoogleDriveLinksFound++;
            result.MappingsMatched++;
            result.RecordReplacement(mimeType);
        }

        Logger.Debug("Updating formula in '{SheetTitle}' [{Row},{Col}]: {Old} -> {New}", sheetTitle, rowIndex, colIndex, formulaValue, updated);
        requests.Add(BuildValueRequest(sheetId, rowIndex, colIndex, updated));
        return requests;
    }

    /// <summary>Repoints the smart chips that link a mapped source file, keeping every other chip as it is.</summary>
    private List<Request> BuildChipRunRequests(CellData cell, int sheetId, int rowIndex, int colIndex, ILinkMappingProvider mappingProvider, LinkUpdateResult result)
    {
        List<Request> requests = new();
        bool changed = false;
        // Every run is copied, changed or not, because the request replaces the cell's full
        // chip-run list.
        List<ChipRun> runs = new();
        foreach (ChipRun run in cell.ChipRuns ?? new List<ChipRun>())
        {
            string? uri = run.Chip?.RichLinkProperties?.Uri;
            ChipRun copy = new() { StartIndex = run.StartIndex, Chip = run.Chip };
            runs.Add(copy);
            // Runs without a URI or with no recognised source key are kept as copied.
            if (uri == null || !scanner.TryExtractSourceKey(uri, out string? sourceKey))
            {
                continue;
            }

            result.TotalLinksScanned++;
            result.GoogleDriveLinksFound++;
            // An unmapped key that is already a destination id counts as already replaced; any
            // other is recorded as unmapped.
            if (!mappingProvider.TryGetMapping(sourceKey!, out DocumentMappingEntry? mapping))
            {
                if (mappingProvider.IsDestinationId(sourceKey!))
                {
                    result.RecordAlreadyReplaced(sourceKey!);
                }
                else
                {
                    result.RecordUnmapped(sourceKey!);
                }

                continue;
            }

            string newUri = scanner.BuildDestinationUrl(uri, sourceKey!, mapping!.DestinationId)!;
            if (string.Equals(newUri, uri, StringComparison.Ordinal))
            {
                result.RecordAlreadyReplaced(sourceKey!);
                continue;
            }

            result.MappingsMatched++;
            result.RecordReplacement(mapping.MimeType);
            // The new chip carries only the rich link URI; other properties of the original chip
            // are not copied onto it.
            copy.Chip = new Chip { RichLinkProperties = new RichLinkProperties { Uri = newUri } };
            changed = true;
        }

        // A request is built only when some chip changed; it writes back the cell's entered value
        // with the new run list, limited by Fields to those two.
        if (changed)
        {
            requests.Add(new Request
            {
                UpdateCells = new UpdateCellsRequest
                {
                    Rows = new List<RowData> { new() { Values = new List<CellData> { new() { UserEnteredValue = cell.UserEnteredValue, ChipRuns = runs } } } },
                    Start = new GridCoordinate { SheetId = sheetId, RowIndex = rowIndex, ColumnIndex = colIndex },
                    Fields = "userEnteredValue,chipRuns"
                }
            });
        }

        return requests;
    }

    /// <summary>
    /// A cell with a cell link or linked runs has its links repointed (and a bare URL value
    /// rewritten); URLs in the value that no link covers are rewritten in the value where the cell
    /// has no runs, else recorded for manual action.
    /// </summary>
    private List<Request> BuildPlainTextCellRequests(CellData cell, string cellValue, string sheetTitle, int sheetId, int rowIndex, int colIndex,
        LinkUpdateResult result, ref int plainUrls, ref int richTextLinks, ref int googleDriveUrls, ref int mappedUrls, HashSet<string> alreadyCountedInCell)
    {
        List<Request> requests = new();
        // The cell's link is looked up on the cell, then in the entered format, then in the
        // effective format; the first non-null one is used.
        string? currentUrl = cell.Hyperlink ?? cell.UserEnteredFormat?.TextFormat?.Link?.Uri ?? cell.EffectiveFormat?.TextFormat?.Link?.Uri;
        List<UrlMatch> matches = scanner.EnumerateMatches(cellValue).ToList();
        // plainUrls counts every URL in the value, recognised or not; googleDriveUrls counts only
        // those with a source key.
        plainUrls += matches.Count;
        googleDriveUrls += matches.Count(m => m.SourceKey != null);

        // A cell with a cell link or linked runs takes this branch and counts once as a linked
        // cell.
        if (HasRunLinks(cell) || currentUrl != null)
        {
            richTextLinks++;
            // newUrl stays empty when there is no cell link, when it is unmapped, or when it
            // already points at the destination.
            string newUrl = string.Empty;
            string? mimeType = null;
            if (currentUrl != null && scanner.TryExtractSourceKey(currentUrl, out string? key)
                && mappingProvider.TryGetMapping(key!, out DocumentMappingEntry? mapping))
            {
                string destination = scanner.BuildDestinationUrl(currentUrl, key!, mapping!.DestinationId)!;
                if (!string.Equals(destination, currentUrl, StringComparison.Ordinal))
                {
                    newUrl = destination;
                    mimeType = mapping.MimeType;
                    mappedUrls++;
                    // HashSet.Add returns false for a key seen earlier in the cell, so the shared
                    // counters rise once per file per cell.
                    if (alreadyCountedInCell.Add(key!))
                    {
                        result.TotalLinksScanned++;
                        result.GoogleDriveLinksFound++;
                        result.MappingsMatched++;
                    }

                    // The destination id goes into the set too, so a later check in this cell
                    // against that id finds it present.
                    alreadyCountedInCell.Add(mapping.DestinationId);
                }
            }

            requests.AddRange(CreateRichTextHyperlinkUpdateRequests(sheetId, rowIndex, colIndex, cell, newUrl, mappingProvider, result, mimeType,
                scanner, currentUrl, alreadyCountedInCell));
            // Value URLs identical to the cell link are left out; the rest are passed on for
            // recording, as this branch does not rewrite the value.
            RecordUnrewrittenValueLinks(cellValue, matches.Where(m => !string.Equals(m.TrimmedUrl, currentUrl, StringComparison.Ordinal)).ToList(),
                result, alreadyCountedInCell, rowIndex, colIndex);
            return requests;
        }

        if (matches.Count == 0)
        {
            return requests;
        }

        List<CellTextSpanReplacement> replacements = new();
        foreach ((UrlMatch match, int index) in EnumerateMatchesWithIndex(cellValue, matches, rowIndex, colIndex))
        {
            // Skipped: matches without a position, without a source key, or repeating a file
            // already counted in this cell, so a second occurrence of one file in the value is
            // neither counted nor rewritten.
            if (index < 0 || match.SourceKey == null || !alreadyCountedInCell.Add(match.SourceKey))
            {
                continue;
            }

            result.TotalLinksScanned++;
            result.GoogleDriveLinksFound++;
            if (!mappingProvider.TryGetMapping(match.SourceKey, out DocumentMappingEntry? mapping))
            {
                if (mappingProvider.IsDestinationId(match.SourceKey))
                {
                    result.RecordAlreadyReplaced(match.SourceKey);
                }
                else
                {
                    result.RecordUnmapped(match.SourceKey);
                }

                continue;
            }

            // Matched is counted before the change check here; a URL already at its destination
            // counts as matched but neither as replaced nor as already replaced.
            result.MappingsMatched++;
            string newUrl = scanner.BuildDestinationUrl(match.TrimmedUrl, match.SourceKey, mapping!.DestinationId)!;
            if (string.Equals(newUrl, match.TrimmedUrl, StringComparison.Ordinal))
            {
                continue;
            }

            mappedUrls++;
            result.RecordReplacement(mapping.MimeType);
            // The span covers the trimmed URL only, so characters the scanner trimmed off after it
            // stay in the text.
            replacements.Add(new CellTextSpanReplacement(index, match.TrimmedUrl.Length, newUrl));
        }

        if (replacements.Count > 0)
        {
            Logger.Debug("Rewriting {Count} URL(s) in the text of '{SheetTitle}' [{Row},{Col}]", replacements.Count, sheetTitle, rowIndex, colIndex);
            requests.Add(BuildRewriteRequest(sheetId, rowIndex, colIndex, cell, SheetsCellTextRewriter.Apply(cellValue, replacements)));
        }

        return requests;
    }
}
