using System.Text.RegularExpressions;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google;
using Google.Apis.Requests;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using NLog;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

/// <summary>
/// Processes Google Sheets cells to update hyperlinks and text URLs
/// Handles both HYPERLINK formulas and plain text URLs with rich-text formatting
/// </summary>
public partial class GoogleSheetsLinkProcessor
{
    private static readonly Logger Logger = LogManager.GetLogger("GoogleSheetsLinkProcessor");
    /// <summary>
    /// Only a literal quoted URL with no embedded quotes is matched, and the pattern must cover the
    /// whole formula. A HYPERLINK built from cell references or nested inside other functions does
    /// not match.
    /// </summary>
    private static readonly Regex HyperlinkWithTextRegex = new(@"^=HYPERLINK\s*\(\s*""([^""]+)""\s*,\s*""([^""]*)""\s*\)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// This is the single-argument form. Its closing parenthesis must follow the URL directly, so
    /// it never matches the two-argument form.
    /// </summary>
    private static readonly Regex HyperlinkRegex = new(@"^=HYPERLINK\s*\(\s*""([^""]+)""\s*\)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private readonly SheetsService sheetsService;
    private readonly ILinkMappingProvider mappingProvider;
    private readonly Configuration configuration;
    private readonly ILinkUrlScanner scanner;
    /// <summary>
    /// Computed once per type. Link and ETag are excluded so the copy never carries over the old
    /// link or the source object's entity tag. Only properties that are both readable and writable
    /// can be copied.
    /// </summary>
    private static readonly System.Reflection.PropertyInfo[] CopyableTextFormatProperties = typeof(TextFormat).GetProperties()
        .Where(p => p.CanRead && p.CanWrite && p.Name != "Link" && p.Name != "ETag").ToArray();

    public GoogleSheetsLinkProcessor(
        SheetsService sheetsService,
        ILinkMappingProvider mappingProvider,
        Configuration configuration,
        ILinkUrlScanner scanner)
    {
        ThrowIf.Argument.IsNull(scanner);
        this.sheetsService = sheetsService;
        this.mappingProvider = mappingProvider;
        this.configuration = configuration;
        this.scanner = scanner;
    }

    /// <summary>
    /// Processes a Google Sheets file
    /// </summary>
    public LinkUpdateResult Process(string spreadsheetId)
    {
        // Every exception ends up as a failed result carrying the message instead of propagating.
        // Counts gathered before the failure are not returned.
        try
        {
            return ProcessInternal(spreadsheetId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Link update failed for file {FileId}", spreadsheetId);
            return new LinkUpdateResult { Failed = true, FailureReason = ex.Message };
        }
    }

    /// <summary>
    /// Processes a Google Sheets file (internal implementation)
    /// </summary>
    private LinkUpdateResult ProcessInternal(string spreadsheetId)
    {
        Logger.Debug("Fetching Google Sheet metadata: {SpreadsheetId}", spreadsheetId);

        SpreadsheetsResource.GetRequest request = this.sheetsService.Spreadsheets.Get(spreadsheetId);
        request.Fields = "sheets(properties(title,sheetId))";

        Spreadsheet spreadsheet = request.ExecuteWithRetry(this.configuration);

        LinkUpdateResult result = new();

        // A spreadsheet with no sheet list returns an empty, non-failed result.
        if (spreadsheet.Sheets == null)
        {
            return result;
        }

        // Process each sheet
        foreach (Sheet sheet in spreadsheet.Sheets)
        {
            string sheetTitle = sheet.Properties.Title;
            int? sheetId = sheet.Properties.SheetId;

            Logger.Trace("Processing sheet: {SheetTitle} (ID: {SheetId})", sheetTitle, sheetId);

            // Get the grid data for this sheet
            Sheet? sheetWithData = GetSheetWithData(spreadsheetId, sheetTitle);

            // A sheet that returns no data blocks is skipped with a warning rather than failing
            // the whole spreadsheet. Its links are neither counted nor rewritten.
            if (sheetWithData?.Data == null || sheetWithData.Data.Count == 0)
            {
                Logger.Warn(
                    "No grid data returned for sheet '{SheetTitle}' (sheetId {SheetId}) in spreadsheet {SpreadsheetId}. Links in this sheet were NOT scanned. Check for unusual characters in sheet title.",
                    sheetTitle,
                    sheet.Properties.SheetId,
                    spreadsheetId);
                continue;
            }

            // The per-category counts are discarded here. Only the requests and the shared result
            // are used.
            List<Request> allSheetUpdates = BuildSheetRequests(sheetWithData, sheetTitle, sheetId!.Value, result, out _);

            // Apply updates in batches if any were found for this sheet
            if (allSheetUpdates.Count > 0)
            {
                Logger.Info(
                    "Updating {Count} cells in sheet: {SheetTitle} (sheetId: {SheetId})",
                    allSheetUpdates.Count,
                    sheetTitle,
                    sheetId);

                // Batch in smaller chunks to avoid request size limits and improve reliability
                const int batchSize = 100;
                for (int i = 0; i < allSheetUpdates.Count; i += batchSize)
                {
                    // The last batch takes whatever remains. For example, 250 requests go out as
                    // batches of 100, 100 and 50.
                    List<Request> batch = allSheetUpdates.GetRange(i, Math.Min(batchSize, allSheetUpdates.Count - i));

                    BatchUpdateSpreadsheetRequest batchRequest = new()
                    {
                        Requests = batch
                    };

                    // Batches are sent in order and each one is awaited before the next. A batch
                    // that still fails after retries throws, and Process turns that into a failed
                    // result. Batches already sent stay applied.
                    _ = this.sheetsService.Spreadsheets.BatchUpdate(batchRequest, spreadsheetId)
                        .ExecuteWithRetry(this.configuration);

                    // If there are more batches, add a small delay to avoid rate limiting
                    if (i + batchSize < allSheetUpdates.Count)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Gets a sheet with its grid data
    /// </summary>
    private Sheet? GetSheetWithData(string spreadsheetId, string sheetTitle)
    {
        // Sheet titles go into an A1 range quoted with single quotes, so each quote in the title
        // is doubled. For example, the title Bob's becomes the range 'Bob''s'. Without this the
        // range would not parse and the sheet would come back with no grid data.
        string escapedSheetTitle = sheetTitle.Replace("'", "''");

        SpreadsheetsResource.GetRequest request = this.sheetsService.Spreadsheets.Get(spreadsheetId);
        request.Ranges = new[] { $"'{escapedSheetTitle}'" };
        request.IncludeGridData = true;
        // The field mask limits the response to what the link scan reads: values, cell and run
        // links, effective links and chip URIs. A field left out here arrives as null, and any
        // check that depends on it silently sees no link.
        request.Fields = "sheets(properties(title,sheetId),data(startRow,startColumn,rowData(values(userEnteredValue,formattedValue,hyperlink,textFormatRuns,userEnteredFormat(textFormat(link)),effectiveFormat(textFormat(link)),chipRuns(startIndex,chip(richLinkProperties(uri,mimeType)))))))";

        IList<Sheet> sheets = request
            .ExecuteWithRetry(this.configuration, callerMemberName: "FetchSheetGridData")
            .Sheets;

        // With a single range requested, the first sheet is the one asked for. A null list gives
        // null, which the caller treats the same as no grid data.
        return sheets == null ? null : sheets.FirstOrDefault();
    }

    /// <summary>
    /// Builds update requests for all relevant cells in a sheet.
    /// </summary>
    public List<Request> BuildRequestsForSheet(Sheet sheet, string sheetTitle, int sheetId, LinkUpdateResult result)
    {
        return BuildSheetRequests(sheet, sheetTitle, sheetId, result, out _);
    }

    /// <summary>
    /// Builds update requests for all relevant cells in a sheet and reports per-category counts.
    /// </summary>
    public List<Request> BuildRequestsForSheet(Sheet sheet,
                                               string sheetTitle,
                                               int sheetId,
                                               LinkUpdateResult result,
                                               out SheetScanCategories categories)
    {
        return BuildSheetRequests(sheet, sheetTitle, sheetId, result, out categories);
    }

    /// <summary>
    /// Records the links in a cell value that already point at a migrated destination as already
    /// updated, counting each destination once per cell.
    /// </summary>
    private void RecordAlreadyUpdatedLinks(string cellValue, LinkUpdateResult result, HashSet<string>? alreadyCountedInCell)
    {
        ThrowIf.Argument.IsNull(result);

        if (string.IsNullOrEmpty(cellValue))
        {
            return;
        }

        // When the caller passes a set, it is shared across every value-text state of one cell, so
        // the same destination is counted once per cell. A null argument gives a fresh set that
        // deduplicates within this call only.
        HashSet<string> counted = alreadyCountedInCell ?? [];

        foreach (UrlMatch match in scanner.EnumerateMatches(cellValue))
        {
            string sourceKey = match.SourceKey;

            // Links that still have a mapping belong to the rewrite path. Only links whose key is
            // already a destination ID count as already updated here.
            if (string.IsNullOrEmpty(sourceKey) ||
                mappingProvider.TryGetMapping(sourceKey, out _) ||
                !mappingProvider.IsDestinationId(sourceKey))
            {
                continue;
            }

            // One cell yields up to two value-text states (cell value, formula text); count each
            // destination link once so the cell contributes a single found link.
            if (!counted.Add(sourceKey))
            {
                continue;
            }

            result.TotalLinksScanned++;
            result.GoogleDriveLinksFound++;
            result.RecordAlreadyReplaced(sourceKey);
        }
    }

    /// <summary>
    /// Processes a formula cell (starting with =) to update hyperlinks
    /// </summary>
    public List<Request> ProcessFormulaCell(
        string formulaValue,
        string sheetTitle,
        int sheetId,
        int rowIndex,
        int colIndex,
        LinkUpdateResult result,
        ref int hyperlinkFormulas,
        ref int mappedUrls)
    {
        return BuildFormulaCellRequests(formulaValue, sheetTitle, sheetId, rowIndex, colIndex, result, ref hyperlinkFormulas, ref mappedUrls, []);
    }

    /// <summary>
    /// Checks chip runs for hyperlinked chips that point at a migrated source file and repoints
    /// them at the destination.
    /// </summary>
    public List<Request> ProcessChipRuns(
        CellData cell,
        int sheetId,
        int rowIndex,
        int colIndex,
        ILinkMappingProvider mappingProvider,
        LinkUpdateResult result)
    {
        return BuildChipRunRequests(cell, sheetId, rowIndex, colIndex, mappingProvider, result);
    }

    /// <summary>
    /// Processes a plain-text cell, updating bare URLs, text-format-run links, and embedded
    /// Google Drive/Sheets/Docs URLs.
    /// </summary>
    public List<Request> ProcessPlainTextCell(
        CellData cell,
        string cellValue,
        string sheetTitle,
        int sheetId,
        int rowIndex,
        int colIndex,
        LinkUpdateResult result,
        ref int plainUrls,
        ref int richTextLinks,
        ref int googleDriveUrls,
        ref int mappedUrls)
    {
        return BuildPlainTextCellRequests(cell, cellValue, sheetTitle, sheetId, rowIndex, colIndex, result, ref plainUrls, ref richTextLinks,
            ref googleDriveUrls, ref mappedUrls, []);
    }

    /// <summary>
    /// Records each Google Drive link found in a cell value once per cell: mapped links as needing
    /// manual action (the cell's run offsets prevent a value rewrite), links already at a
    /// destination as already replaced, and all others as unmapped. A mapped link whose
    /// destination was already counted in the cell is skipped.
    /// </summary>
    private void RecordUnrewrittenValueLinks(string cellValue,
                                             IReadOnlyList<UrlMatch> matches,
                                             LinkUpdateResult result,
                                             HashSet<string>? alreadyCountedInCell,
                                             int rowIndex,
                                             int colIndex)
    {
        if (string.IsNullOrEmpty(cellValue) || matches.Count == 0)
        {
            return;
        }

        HashSet<string> counted = alreadyCountedInCell ?? new HashSet<string>(StringComparer.Ordinal);

        foreach (UrlMatch match in matches)
        {
            string sourceKey = match.SourceKey;

            if (string.IsNullOrEmpty(sourceKey))
            {
                continue;
            }

            bool isMapped = mappingProvider.TryGetMapping(sourceKey, out DocumentMappingEntry? mapping);

            // A mapped source whose destination was already counted in this cell is skipped. This
            // keeps a cell holding both the old and the new link from counting as two links.
            if (isMapped && counted.Contains(mapping!.DestinationId))
            {
                continue;
            }

            // Each source key counts at most once per cell, even if the scanner returns it several
            // times.
            if (!counted.Add(sourceKey))
            {
                continue;
            }

            result.TotalLinksScanned++;
            result.GoogleDriveLinksFound++;

            // A mapped link reaching this point was not rewritten, because its text has no run
            // linking it and editing the value would shift run offsets. It is therefore flagged
            // for manual action instead of being counted as replaced.
            if (isMapped)
            {
                Logger.Warn(
                    "Cell [{Row},{Col}] holds a mapped URL in its text that no run links; the run offsets prevent a value rewrite, recorded for manual follow-up: {SourceFileId}",
                    rowIndex,
                    colIndex,
                    sourceKey);
                result.RecordManualActionRequired(sourceKey);
            }
            else if (mappingProvider.IsDestinationId(sourceKey))
            {
                result.RecordAlreadyReplaced(sourceKey);
            }
            else
            {
                result.RecordUnmapped(sourceKey);
            }
        }
    }

    /// <summary>
    /// Enumerates matches paired with their index in the cell value. Each match is searched for
    /// after the end of the previously located match; a match that cannot be found is paired with
    /// -1.
    /// </summary>
    private static IEnumerable<(UrlMatch Match, int Index)> EnumerateMatchesWithIndex(string cellValue,
                                                                                       IEnumerable<UrlMatch> matches,
                                                                                       int rowIndex,
                                                                                       int colIndex)
    {
        int searchFrom = 0;

        foreach (UrlMatch match in matches)
        {
            // The search starts after the end of the previous match, so repeated identical URLs
            // map to successive occurrences rather than all to the first one.
            int index = cellValue.IndexOf(match.RawMatch, searchFrom, StringComparison.Ordinal);

            if (index < 0)
            {
                Logger.Warn(
                    "Cell [{Row},{Col}]: scanner match {Url} was not found in the cell text and is left unrewritten",
                    rowIndex,
                    colIndex,
                    match.TrimmedUrl);

                // An unlocated match is still yielded, with -1, so callers can see it. Callers
                // must check for a negative index before using it as an offset.
                yield return (match, -1);
                continue;
            }

            // The cursor only advances on a found match, so a missing match does not skip text for
            // later ones.
            searchFrom = index + match.RawMatch.Length;
            yield return (match, index);
        }
    }

    /// <summary>
    /// Re-anchors a cell's text format runs onto a rewritten value, dropping runs that start at or
    /// beyond the new value's end and transforming each kept run's format.
    /// </summary>
    private static List<TextFormatRun>? ReanchorRuns(CellData existingCell, CellTextRewrite rewrite,
        Func<TextFormat, TextFormat> formatTransform)
    {
        IList<TextFormatRun>? originalRuns = existingCell.TextFormatRuns;

        if (originalRuns == null || originalRuns.Count <= 0)
        {
            return null;
        }

        // Offsets are compared against the new value, because a rewrite can shorten the text.
        int newValueLength = rewrite.NewValue.Length;

        // Runs are sorted by StartIndex for the API.
        return originalRuns
            .Select(item => (StartIndex: rewrite.Reanchor(item.StartIndex.GetValueOrDefault()), item.Format))
            // A run whose anchor lands at the new text's end has no surviving text to span; drop
            // it rather than sending an offset the API rejects as out of range.
            .Where(item => item.StartIndex < newValueLength)
            // Runs re-anchored onto the same offset collapse into the last one.
            .GroupBy(item => item.StartIndex)
            .Select(group => group.Last())
            .OrderBy(item => item.StartIndex)
            .Select(item => new TextFormatRun { StartIndex = item.StartIndex, Format = formatTransform(item.Format) })
            .ToList();
    }

    /// <summary>
    /// Writes an already computed cell-text rewrite back into a cell, re-anchoring its text format
    /// runs.
    /// </summary>
    private static Request BuildRewriteRequest(int sheetId, int rowIndex, int colIndexInt, CellData existingCell, CellTextRewrite rewrite)
    {
        // The identity transform keeps every run's format, including its link, and only moves the
        // offsets.
        List<TextFormatRun>? runs = ReanchorRuns(existingCell, rewrite, format => format);

        CellData newCell = new()
        {
            UserEnteredValue = new ExtendedValue
            {
                StringValue = rewrite.NewValue
            },
            TextFormatRuns = runs
        };

        return new Request
        {
            UpdateCells = new UpdateCellsRequest
            {
                Rows = new List<RowData> { new() { Values = new List<CellData> { newCell } } },
                Start = new GridCoordinate
                {
                    SheetId = sheetId,
                    RowIndex = rowIndex,
                    ColumnIndex = colIndexInt
                },
                Fields = runs != null ? "userEnteredValue,textFormatRuns" : "userEnteredValue"
            }
        };
    }

    /// <summary>
    /// Creates an updated HYPERLINK formula with the new URL and updated mapping if available
    /// </summary>
    public static string? UpdateHyperlinkFormula(string formula, ILinkMappingProvider mappingProvider, ILinkUrlScanner scanner)
    {
        return UpdateHyperlinkFormulaCore(formula, mappingProvider, scanner, out _);
    }

    /// <summary>
    /// Creates an updated HYPERLINK formula with the new URL and updated mapping if available
    /// </summary>
    /// <param name="formula">The formula to update</param>
    /// <param name="mappingProvider">The mapping provider</param>
    /// <param name="mimeType">Receives the mapped file's MIME type.</param>
    /// <returns>The updated formula or null if no update is needed</returns>
    public static string? UpdateHyperlinkFormula(string formula, ILinkMappingProvider mappingProvider, ILinkUrlScanner scanner, out string? mimeType)
    {
        return UpdateHyperlinkFormulaCore(formula, mappingProvider, scanner, out mimeType);
    }

    /// <summary>
    /// Replaces the Google document links in a formula's text using the scanner.
    /// </summary>
    public static string UpdateFormulaUrls(string formula, ILinkUrlScanner scanner, out int replacementCount)
    {
        return scanner.ReplaceUrlsInText(formula, out replacementCount);
    }

    /// <summary>
    /// True when the formula is a HYPERLINK formula.
    /// </summary>
    public static bool IsHyperlinkFormula(string formula)
    {
        return !string.IsNullOrEmpty(formula) && (HyperlinkWithTextRegex.IsMatch(formula) || HyperlinkRegex.IsMatch(formula));
    }

    private static string? UpdateHyperlinkFormulaCore(string formula, ILinkMappingProvider mappingProvider, ILinkUrlScanner scanner, out string? mimeType)
    {
        mimeType = null;
        // The two-argument form is tried first and the one-argument form second. Both return null
        // when no key can be extracted or no mapping exists, which means "leave the formula as
        // is".
        Match match = HyperlinkWithTextRegex.Match(formula);

        if (match.Success)
        {
            string originalUrl = match.Groups[1].Value;
            string visibleText = match.Groups[2].Value;

            Logger.Trace("Found HYPERLINK formula with URL: {Url}", originalUrl);

            if (!scanner.TryExtractSourceKey(originalUrl, out string? sourceKey))
            {
                Logger.Debug("Could not extract source key from HYPERLINK URL: {Url}", originalUrl);
                return null;
            }

            if (!mappingProvider.TryGetMapping(sourceKey!, out DocumentMappingEntry? mapping))
            {
                Logger.Debug("No mapping found for source file ID in HYPERLINK: {SourceFileId}", sourceKey);
                return null;
            }

            string newUrl = scanner.BuildDestinationUrl(originalUrl, sourceKey!, mapping!.DestinationId);

            mimeType = mapping.MimeType;

            // The visible text is put back as captured. The pattern already rules out quotes
            // inside it, so the rebuilt string literal stays well formed.
            return $"=HYPERLINK(\"{newUrl}\",\"{visibleText}\")";
        }

        // Handle HYPERLINK formulas without visible text
        Match match2 = HyperlinkRegex.Match(formula);

        if (!match2.Success)
        {
            return null;
        }

        string originalUrl2 = match2.Groups[1].Value;

        Logger.Trace("Found single-argument HYPERLINK formula with URL: {Url}", originalUrl2);

        if (!scanner.TryExtractSourceKey(originalUrl2, out string? sourceKey2))
        {
            return null;
        }

        if (!mappingProvider.TryGetMapping(sourceKey2!, out DocumentMappingEntry? mapping2))
        {
            return null;
        }

        string newUrl2 = scanner.BuildDestinationUrl(originalUrl2, sourceKey2!, mapping2!.DestinationId);

        mimeType = mapping2.MimeType;

        return $"=HYPERLINK(\"{newUrl2}\")";
    }

    /// <summary>
    /// Creates update requests for a cell that contains rich text with hyperlinks
    /// Handles cells with no format runs or format runs with links
    /// </summary>
    /// <param name="mimeType">The destination mime type (may be null), recorded with the replacement.</param>
    /// <param name="currentUrl">The cell's existing cell-level link URL (may be null).</param>
    /// <param name="alreadyCountedInCell">
    /// Source keys already counted for this cell, so a run link of one source file counts only
    /// once per cell.
    /// </param>
    public static List<Request> CreateRichTextHyperlinkUpdateRequests(
        int sheetId,
        int rowIndex,
        int colIndex,
        CellData existingCell,
        string newUrl,
        ILinkMappingProvider mappingProvider,
        LinkUpdateResult result,
        string? mimeType,
        ILinkUrlScanner scanner,
        string? currentUrl = null,
        HashSet<string>? alreadyCountedInCell = null)
    {
        return CreateRichTextHyperlinkUpdateRequestsCore(sheetId, rowIndex, colIndex, existingCell, newUrl, mappingProvider, result, mimeType, scanner, currentUrl, alreadyCountedInCell ?? []);
    }

    private static List<Request> CreateRichTextHyperlinkUpdateRequestsCore(int sheetId,
                                                                          int rowIndex,
                                                                          int colIndex,
                                                                          CellData existingCell,
                                                                          string newUrl,
                                                                          ILinkMappingProvider mappingProvider,
                                                                          LinkUpdateResult result,
                                                                          string? mimeType,
                                                                          ILinkUrlScanner scanner,
                                                                          string? currentUrl,
                                                                          HashSet<string>? alreadyCountedInCell)
    {
        List<Request> requests = new();

        // Check if we have text format runs with hyperlinks
        if (existingCell.TextFormatRuns == null || existingCell.TextFormatRuns.Count == 0)
        {
            // No format runs - this is a simple hyperlink cell
            // We should update the hyperlink property directly
            if (!string.IsNullOrEmpty(newUrl))
            {
                // The replacement is counted once the new URL is known, before the request is
                // sent. A batch that fails later leaves this count in place.
                result.RecordReplacement(mimeType);

                // No runs means the cell-level link is the only link, so either the whole value
                // plus link is rewritten, or only the link.
                if (IsBareUrlCell(existingCell, currentUrl))
                {
                    // The cell IS the URL - rewrite its value text too; otherwise it keeps
                    // displaying the old link address even though the link now points elsewhere.
                    Logger.Debug("Bare URL cell [{Row},{Col}] (no runs): rewriting value and link: {Url}", rowIndex, colIndex, newUrl);
                    requests.Add(BuildBareUrlRewriteRequest(sheetId, rowIndex, colIndex, existingCell, currentUrl, newUrl));
                }
                else
                {
                    // The URL is embedded in longer text; only the cell link needs the new address.
                    Logger.Debug("No text format runs for [{Row},{Col}], using cell-level link update: {Url}", rowIndex, colIndex, newUrl);
                    requests.Add(BuildCellLinkRequest(sheetId, rowIndex, colIndex, newUrl));
                }
            }

            return requests;
        }

        // Update each format run that has a link
        // CRITICAL: Preserve ALL text format runs (including both URL and non-URL runs)
        List<TextFormatRun> updatedRuns = new();
        bool hasAnyLinkChanges = false;
        bool bareUrlOnly = true;
        bool countedCell = false;

        // Old and new target of the earliest updated run link, used to detect whether the runs repoint a bare URL cell to one destination.
        string? firstUpdatedLink = null;
        string? firstDestinationUrl = null;

        // Every run is copied into the new list, with or without a link. Sending textFormatRuns
        // replaces the whole list, so any run left out would lose its formatting.
        foreach (TextFormatRun run in existingCell.TextFormatRuns)
        {
            // Create a shallow copy of the run
            TextFormatRun updatedRun = new()
            {
                StartIndex = run.StartIndex
            };

            if (run.Format?.Link?.Uri != null)
            {
                // This run has a link - check if it needs updating
                string currentLinkUrl = run.Format.Link.Uri;

                // Check if this is a Google file URL that we should update
                if (scanner.TryExtractSourceKey(currentLinkUrl, out string? sourceKeyFromUrl) &&
                    mappingProvider.TryGetMapping(sourceKeyFromUrl!, out DocumentMappingEntry? mapping))
                {
                    // Build full destination URL
                    string destinationUrl = scanner.BuildDestinationUrl(currentLinkUrl, sourceKeyFromUrl!, mapping!.DestinationId);

                    // A run already pointing at its destination URL counts as unchanged, so a
                    // second pass over a migrated cell sends nothing.
                    if (!string.Equals(destinationUrl, currentLinkUrl, StringComparison.Ordinal))
                    {
                        // Clone the format with the new link
                        updatedRun.Format = CloneFormatWithNewLink(run.Format, destinationUrl);
                        hasAnyLinkChanges = true;

                        // The first changed link is remembered. Any later changed run with a
                        // different old link clears bareUrlOnly, because the cell then points at
                        // more than one file.
                        if (firstUpdatedLink == null)
                        {
                            firstUpdatedLink = currentLinkUrl;
                            firstDestinationUrl = destinationUrl;
                        }
                        else if (!string.Equals(firstUpdatedLink, currentLinkUrl, StringComparison.Ordinal))
                        {
                            bareUrlOnly = false;
                        }

                        // A null set counts every changed run. A shared set counts each source key
                        // once per cell, however many runs link it.
                        if (alreadyCountedInCell == null || alreadyCountedInCell.Add(sourceKeyFromUrl!))
                        {
                            result.TotalLinksScanned++;
                            result.GoogleDriveLinksFound++;
                            result.MappingsMatched++;
                        }

                        // The replacement is recorded once per cell, using the MIME type of the
                        // first changed run's mapping.
                        if (!countedCell)
                        {
                            countedCell = true;
                            result.RecordReplacement(mapping.MimeType);
                        }

                        Logger.Debug("Updating text format run link at startIndex {StartIndex}: {OldUrl} -> {NewUrl}",
                            run.StartIndex, currentLinkUrl, destinationUrl);
                    }
                    else
                    {
                        updatedRun.Format = run.Format;
                    }
                }
                else
                {
                    // Not a Google file URL or no mapping - keep unchanged
                    updatedRun.Format = run.Format;
                }
            }
            else
            {
                // This run doesn't have a link - preserve it unchanged
                updatedRun.Format = run.Format;
            }

            // Always add the run, even if unchanged or without links
            updatedRuns.Add(updatedRun);
        }

        // The cell is treated as a bare URL only when all of the following hold: every changed run
        // shared one old link, the value equals that link, and every linked run points at either
        // that link or its new destination. Only then is rewriting the value text safe.
        if (hasAnyLinkChanges && bareUrlOnly && IsBareUrlCell(existingCell, firstUpdatedLink) &&
            existingCell.TextFormatRuns.All(run => run.Format?.Link?.Uri == null ||
                string.Equals(run.Format.Link.Uri, firstUpdatedLink, StringComparison.Ordinal) ||
                string.Equals(run.Format.Link.Uri, firstDestinationUrl, StringComparison.Ordinal)))
        {
            // The runs repoint the whole cell - a bare URL cell whose value text must move with its
            // link, or the value keeps displaying the old link address after the change applies.
            // Every run's link either points at the old address or already at the new one.
            Logger.Debug("Bare URL cell [{Row},{Col}] with run links: rewriting value, link and run offsets: {Url}", rowIndex, colIndex, firstDestinationUrl);
            requests.Add(BuildBareUrlRewriteRequest(sheetId, rowIndex, colIndex, existingCell, firstUpdatedLink, firstDestinationUrl!));
            return requests;
        }

        // If any links were updated, use textFormatRuns update with ALL runs
        if (hasAnyLinkChanges)
        {
            // Create the updated cell with textFormatRuns only
            CellData updatedCell = new()
            {
                TextFormatRuns = updatedRuns
            };

            Request updateRequest = new()
            {
                UpdateCells = new UpdateCellsRequest
                {
                    Rows = new List<RowData>
                    {
                        new()
                        {
                            Values = new List<CellData> { updatedCell }
                        }
                    },
                    Start = new GridCoordinate
                    {
                        SheetId = sheetId,
                        RowIndex = rowIndex,
                        ColumnIndex = colIndex
                    },
                    // Only update the textFormatRuns, not the value
                    Fields = "textFormatRuns"
                }
            };

            requests.Add(updateRequest);

            Logger.Debug("Sending textFormatRuns update for [{Row},{Col}] with {RunCount} runs",
                rowIndex, colIndex, updatedRuns.Count);
        }
        else if (!HasRunLinks(existingCell))
        {
            // No format runs carry a link, so the cell-level link (and a bare URL value) still
            // needs the new address. A cell whose runs carry links is left alone: the runs are the
            // authority on which file each piece of text belongs to.
            if (!string.IsNullOrEmpty(newUrl))
            {
                result.RecordReplacement(mimeType);

                // The runs here are styling only, so the value rewrite keeps their offsets aligned.
                if (IsBareUrlCell(existingCell, currentUrl))
                {
                    // The whole value is the URL: rewrite the value itself so the new
                    // address is what the cell displays.
                    Logger.Debug("Bare URL cell [{Row},{Col}]: rewriting value, link and run offsets: {Url}", rowIndex, colIndex, newUrl);
                    requests.Add(BuildBareUrlRewriteRequest(sheetId, rowIndex, colIndex, existingCell, currentUrl, newUrl));
                }
                else
                {
                    Logger.Debug("Runs for [{Row},{Col}] carry styling only; using cell-level link update: {Url}", rowIndex, colIndex, newUrl);
                    requests.Add(BuildCellLinkRequest(sheetId, rowIndex, colIndex, newUrl));
                }
            }
        }

        return requests;
    }

    /// <summary>
    /// True when at least one of the cell's text format runs carries a hyperlink
    /// </summary>
    private static bool HasRunLinks(CellData cell)
    {
        IList<TextFormatRun>? runs = cell.TextFormatRuns;
        return runs != null && runs.Count > 0 && runs.Any(r => r.Format?.Link?.Uri != null);
    }

    /// <summary>
    /// Evaluates the text format runs covering each occurrence of a source in the cell value.
    /// Occurrences come from the scanner's matches of the source; when there are none, every
    /// literal occurrence of the source key is used instead. Reports whether any occurrence's runs
    /// link the destination and whether all occurrences are settled (linked to the destination
    /// and to no other mapped source).
    /// </summary>
    private RunLinkState EvaluateRunLinks(CellData cell,
                                          string cellValue,
                                          IReadOnlyList<UrlMatch> matches,
                                          string sourceKey,
                                          string destinationKey,
                                          int rowIndex,
                                          int colIndex)
    {
        IList<TextFormatRun>? textFormatRuns = cell.TextFormatRuns;

        if (textFormatRuns == null || textFormatRuns.Count <= 0 || string.IsNullOrEmpty(cellValue))
        {
            // The default state reads as no run links the destination and the cell is not settled.
            return default;
        }

        List<TextFormatRun> runs = textFormatRuns
            .OrderBy(item => item.StartIndex.GetValueOrDefault())
            .ToList();
        (int Start, int End)[] spans = new (int Start, int End)[runs.Count];

        for (int i = 0; i < runs.Count; i++)
        {
            // Each run spans from its start to the next run's start, and the last run ends at the
            // text end. For example, runs at 0 and 5 in 12 characters give the spans (0,5) and
            // (5,12).
            spans[i] = (runs[i].StartIndex.GetValueOrDefault(),
                        i + 1 < runs.Count ? runs[i + 1].StartIndex.GetValueOrDefault() : cellValue.Length);
        }

        List<RunLinkState> states = new();

        foreach ((UrlMatch match, int index) in EnumerateMatchesWithIndex(cellValue, matches, rowIndex, colIndex))
        {
            if (index >= 0 && string.Equals(match.SourceKey, sourceKey, StringComparison.Ordinal))
            {
                // The range covers the trimmed URL length, so trailing characters that the scanner
                // trimmed off are not checked for runs.
                states.Add(EvaluateRunsForSource(RunsOverlapping(index, index + match.TrimmedUrl.Length), destinationKey));
            }
        }

        if (states.Count == 0)
        {
            // This fallback only runs when no scanner match of this source was located. It then
            // checks every literal occurrence of the key.
            int start = cellValue.IndexOf(sourceKey, StringComparison.Ordinal);

            while (start >= 0)
            {
                int end = start + sourceKey.Length;
                states.Add(EvaluateRunsForSource(RunsOverlapping(start, end), destinationKey));
                start = cellValue.IndexOf(sourceKey, end, StringComparison.Ordinal);
            }
        }

        if (states.Count == 0)
        {
            return default;
        }

        return new RunLinkState(states.Any(state => state.AnyAtDestination), states.All(state => state.Settled));

        List<TextFormatRun> RunsOverlapping(int rangeStart, int rangeEnd)
        {
            List<TextFormatRun> overlapping = new();

            for (int i = 0; i < spans.Length; i++)
            {
                // Spans are half-open, so a run that ends exactly where the range starts does not
                // overlap it.
                if (spans[i].Start < rangeEnd && spans[i].End > rangeStart)
                {
                    overlapping.Add(runs[i]);
                }
            }

            return overlapping;
        }
    }

    private RunLinkState EvaluateRunsForSource(IEnumerable<TextFormatRun> runs, string sourceKey)
    {
        bool sawRunReferencingSourceDestination = false;
        bool sawRunReferencingOtherMappedSource = false;

        foreach (TextFormatRun run in runs)
        {
            string? runUrl = run.Format?.Link?.Uri;

            if (runUrl is not { Length: > 0 })
            {
                continue;
            }

            if (!this.scanner.TryExtractSourceKey(runUrl, out string? runSourceKey))
            {
                continue;
            }

            if (string.Equals(runSourceKey, sourceKey, StringComparison.Ordinal))
            {
                sawRunReferencingSourceDestination = true;
                continue;
            }

            if (this.mappingProvider.TryGetMapping(runSourceKey!, out _))
            {
                sawRunReferencingOtherMappedSource = true;
            }
        }

        // An occurrence is settled only when some run links the expected key and no run links any
        // other mapped source.
        return new RunLinkState(sawRunReferencingSourceDestination, sawRunReferencingSourceDestination && !sawRunReferencingOtherMappedSource);
    }

    /// <summary>
    /// Checks whether a cell is a bare URL: its value is just the linked source URL itself, not a
    /// longer string with the URL embedded in it.
    /// </summary>
    private static bool IsBareUrlCell(CellData cell, string? url)
    {
        // Surrounding whitespace in the value is ignored, but the comparison is otherwise exact
        // and case-sensitive. An empty or null URL is never treated as bare.
        return !string.IsNullOrEmpty(url) && string.Equals(cell.UserEnteredValue?.StringValue?.Trim(), url, StringComparison.Ordinal);
    }

    /// <summary>
    /// Builds a request that rewrites a bare-URL cell: its value text, its cell-level link, and
    /// its run offsets, so the value no longer reads as a stale link on reload.
    /// </summary>
    private static Request BuildBareUrlRewriteRequest(int sheetId, int rowIndex, int colIndexInt, CellData cell, string? url, string linkUri)
    {
        // A run cell's value may glue the linked URL to adjacent text without a separator; replace
        // just the URL's character range so the adjacent text survives the rewrite.
        string oldValue = cell.UserEnteredValue.StringValue;
        // If the URL is not found in the value, the whole value is treated as the span to replace.
        int changeStart = oldValue.IndexOf(url!, StringComparison.Ordinal);
        int changeLength = url!.Length;

        if (changeStart < 0)
        {
            changeStart = 0;
            changeLength = oldValue.Length;
        }

        (int localStart, int localOldLength, int localNewLength) =
            SheetsCellTextRewriter.FindChangedSpan(oldValue.Substring(changeStart, changeLength), linkUri);
        CellTextRewrite rewrite = SheetsCellTextRewriter.Apply(oldValue,
            [
                new CellTextSpanReplacement(changeStart + localStart, localOldLength, linkUri[localStart..(localStart + localNewLength)])
            ]);

        // Every kept run is given the new link. A run with no format starts from an empty format,
        // so each piece of the bare URL's text links to the destination.
        List<TextFormatRun>? runs = ReanchorRuns(cell, rewrite, format => CopyFormatWithLink(format ?? new TextFormat(), linkUri));

        CellData newCell = new()
        {
            UserEnteredValue = new ExtendedValue
            {
                StringValue = rewrite.NewValue
            },
            UserEnteredFormat = new CellFormat
            {
                TextFormat = new TextFormat
                {
                    Link = new Link { Uri = linkUri }
                }
            },
            TextFormatRuns = runs
        };

        return new Request
        {
            UpdateCells = new UpdateCellsRequest
            {
                Rows = new List<RowData>
                {
                    new()
                    {
                        Values = new List<CellData>
                        {
                            newCell
                        }
                    }
                },
                Start = new GridCoordinate
                {
                    SheetId = sheetId,
                    RowIndex = rowIndex,
                    ColumnIndex = colIndexInt
                },
                Fields = runs != null ? "userEnteredValue,userEnteredFormat.textFormat.link,textFormatRuns" : "userEnteredValue,userEnteredFormat.textFormat.link"
            }
        };
    }

    /// <summary>
    /// Builds a request that rewrites just a cell's cell-level link, leaving the cell value text
    /// untouched.
    /// </summary>
    private static Request BuildCellLinkRequest(int sheetId, int rowIndex, int colIndexInt, string newUrl)
    {
        return new Request
        {
            UpdateCells = new UpdateCellsRequest
            {
                Rows = new List<RowData>
                {
                    new()
                    {
                        Values = new List<CellData>
                        {
                            new()
                            {
                                // Only the link is in the mask, so the value, the runs and other
                                // text formatting stay as they were.
                                UserEnteredFormat = new CellFormat
                                {
                                    TextFormat = new TextFormat
                                    {
                                        Link = new Link
                                        {
                                            Uri = newUrl
                                        }
                                    }
                                }
                            }
                        }
                    }
                },
                Start = new GridCoordinate
                {
                    SheetId = sheetId,
                    RowIndex = rowIndex,
                    ColumnIndex = colIndexInt
                },
                Fields = "userEnteredFormat.textFormat.link"
            }
        };
    }

    /// <summary>
    /// Builds a request that rewrites a cell's full value, as a formula when it starts with "=".
    /// </summary>
    private static Request BuildValueRequest(int sheetId, int rowIndex, int colIndexInt, string formulaOrText)
    {
        return new Request
        {
            UpdateCells = new UpdateCellsRequest
            {
                Rows = new List<RowData>
                {
                    new()
                    {
                        Values = new List<CellData>
                        {
                            new()
                            {
                                // Use only one value type - prefer formula if present, otherwise use string
                                UserEnteredValue = new ExtendedValue
                                {
                                    FormulaValue = formulaOrText.StartsWith("=") ? formulaOrText : null,
                                    StringValue = formulaOrText.StartsWith("=") ? null : formulaOrText
                                }
                            }
                        }
                    }
                },
                Start = new GridCoordinate
                {
                    SheetId = sheetId,
                    RowIndex = rowIndex,
                    ColumnIndex = colIndexInt
                },
                Fields = "userEnteredValue"
            }
        };
    }

    /// <summary>
    /// Creates a new format for a run with a new URL
    /// </summary>
    public static TextFormat CloneFormatWithNewLink(TextFormat original, string newUrl)
    {
        return CopyFormatWithLink(original, newUrl);
    }

    private static TextFormat CopyFormatWithLink(TextFormat format, string newUrl)
    {
        // Create a new TextFormat with the same properties but new link
        TextFormat cloned = new();

        // Copy all properties from original
        foreach (System.Reflection.PropertyInfo prop in CopyableTextFormatProperties)
        {
            object? value = prop.GetValue(format);
            // Null properties are skipped, so the copy leaves unset what the source left unset
            // instead of explicitly clearing it.
            if (value != null)
            {
                prop.SetValue(cloned, value);
            }
        }

        // Set the new link
        cloned.Link = new Link
        {
            Uri = newUrl
        };

        return cloned;
    }

    private sealed class MappingState
    {
        public bool Flag { get; set; }

        public DocumentMappingEntry? Entry { get; set; }

        public bool Recorded { get; set; }
    }

    /// <summary>
    /// The default value (false, false) stands for "no run links the destination".
    /// </summary>
    private readonly record struct RunLinkState(bool AnyAtDestination, bool Settled);
}
