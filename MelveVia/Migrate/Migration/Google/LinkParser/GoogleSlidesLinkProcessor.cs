/*
 * Rewrites Google Drive links inside one Google Slides presentation so they point at migrated
 * destinations. Process fetches the presentation and runs two passes that share a single
 * LinkUpdateResult. The first pass gathers unlinked text from slides, notes, layouts and masters
 * and turns Drive URLs found in it into ReplaceAllText requests. The second pass re-fetches the
 * presentation and builds requests for text runs, table cells and element-level links on shapes,
 * images and lines. Both passes send their requests through ExecuteBatchRequests, which splits
 * them into batches of at most 500 without separating DeleteText/InsertText requests from the
 * request after them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Slides.v1;
using Google.Apis.Slides.v1.Data;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

/// <summary>
/// Processes Google Slides presentations to replace Google Drive links with updated versions.
/// </summary>
public partial class GoogleSlidesLinkProcessor
{
    /// <summary>
    /// Static, so every instance writes under the same logger name.
    /// </summary>
    private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("GoogleSlidesLinkProcessor");
    /// <summary>
    /// Computed once per process: every readable and writable TextStyle property except Link and
    /// ETag, so a clone copies formatting but gets a new link and no ETag.
    /// </summary>
    private static readonly System.Reflection.PropertyInfo[] textStylePropertiesCache =
        typeof(TextStyle).GetProperties()
            .Where(p => p.CanRead && p.CanWrite && p.Name != "Link" && p.Name != "ETag")
            .ToArray();

    /// <summary>
    /// Used for both fetching and batch updates; each call goes through ExecuteWithRetry with the
    /// stored configuration.
    /// </summary>
    private readonly SlidesService slidesService;
    /// <summary>
    /// Maps a source key to a DocumentMappingEntry and tells whether a key is already a destination
    /// ID.
    /// </summary>
    private readonly ILinkMappingProvider mappingProvider;
    private readonly Configuration configuration;
    /// <summary>
    /// Finds Drive URLs, extracts their source keys and builds destination URLs; both passes use it
    /// the same way.
    /// </summary>
    private readonly ILinkUrlScanner scanner;
    public GoogleSlidesLinkProcessor(
        SlidesService slidesService,
        ILinkMappingProvider mappingProvider,
        Configuration configuration,
        ILinkUrlScanner scanner)
    {
        ThrowIf.Argument.IsNull(scanner);
        this.slidesService = slidesService;
        this.mappingProvider = mappingProvider;
        this.configuration = configuration;
        this.scanner = scanner;
    }

    /// <summary>
    /// Process a presentation file to replace Google Drive links with updated versions.
    /// </summary>
    /// <param name="presentationId">The ID of the presentation file</param>
    /// <returns>Statistics about the link processing</returns>
    public LinkUpdateResult Process(string presentationId)
    {
        // Any exception from either pass, including fetch or batch failures, becomes a result with
        // Failed set and the exception message. Counters gathered before the failure are not
        // returned, because a new result is built.
        try
        {
            return ProcessInternal(presentationId);
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Link update failed for file {FileId}", presentationId);
            return new LinkUpdateResult { Failed = true, FailureReason = ex.Message };
        }
    }

    private LinkUpdateResult ProcessInternal(string presentationId)
    {
        logger.Debug("Fetching Google Slides presentation: {PresentationId}", presentationId);

        var presentationRequest = slidesService.Presentations.Get(presentationId);
        // The first fetch supplies the text for pass A, and pass B also uses it when pass A builds
        // no requests.
        Presentation presentation = presentationRequest.ExecuteWithRetry(configuration);

        // With no Slides collection the method returns an empty result, so layouts and masters are
        // not scanned in this case.
        if (presentation.Slides == null)
        {
            logger.Debug("Presentation has no slides: {PresentationId}", presentationId);
            return new LinkUpdateResult();
        }

        // The same result instance collects counters from both passes and is what the caller
        // receives.
        LinkUpdateResult result = new LinkUpdateResult();

        // Pass A: replace raw plain-text URLs in text
        List<Request> updateRequests = BuildTextReplacementRequests(presentation, mappingProvider, result, scanner);
        if (updateRequests.Count > 0)
        {
            logger.Info("Replacing {Count} plain text URL(s) in presentation: {PresentationId}", updateRequests.Count, presentationId);
            List<Response> replacementResponses = ExecuteBatchRequests(updateRequests, presentationId);
            // The replies from pass A's batches are passed on together with the current
            // replacement count and the shared result.
            ApplyReplacementResponses(presentationId, result.LinksReplaced, replacementResponses, result);
            
            // Re-fetch presentation since plain text replacements may shift character indices
            presentationRequest = slidesService.Presentations.Get(presentationId);
            // Pass B reads hyperlinks and text from this fresh copy, so the indices and URLs it
            // works from reflect pass A's edits.
            presentation = presentationRequest.ExecuteWithRetry(configuration);
        }

        // Runs even when pass A made no changes, and adds to the counters pass A already set.
        List<Request> updateRequests2 = BuildHyperlinkRequests(presentation, mappingProvider, result, scanner);
        if (updateRequests2.Count > 0)
        {
            // Reversing makes the requests built for later elements execute first. Because
            // chunking keeps a DeleteText or InsertText together with the request after it, the
            // reversed pairs are still kept together.
            updateRequests2.Reverse();
            logger.Info("Updating {Count} hyperlinks in presentation: {PresentationId}", updateRequests2.Count, presentationId);
            ExecuteBatchRequests(updateRequests2, presentationId);
        }

        // Only LinksReplaced is checked here, so a run that found unmapped links but replaced none
        // also logs this message.
        if (result.LinksReplaced == 0)
        {
            logger.Debug("No links to update in presentation: {PresentationId}", presentationId);
        }

        return result;
    }

    /// <summary>
    /// Execute batch update requests in chunks of at most 500 requests, returning all replies.
    /// Splitting falls on request boundaries and keeps delete+insert pairs that target
    /// the same run together (see <see cref="ChunkRequests"/>).
    /// </summary>
    private List<Response> ExecuteBatchRequests(List<Request> requests, string presentationId)
    {
        List<Response> allResponses = new List<Response>();
        // Example: 1,200 unpaired requests give batches of 500, 500 and 200, sent in that order.
        List<List<Request>> chunks = ChunkRequestsCore(requests, 500);

        for (int i = 0; i < chunks.Count; i++)
        {
            BatchUpdatePresentationRequest request = new BatchUpdatePresentationRequest
            {
                Requests = chunks[i]
            };
            var req = slidesService.Presentations.BatchUpdate(request, presentationId);
            BatchUpdatePresentationResponse response = req.ExecuteWithRetry(configuration);
            // Batches with no replies add nothing, so the returned list can be shorter than the
            // request list.
            if (response?.Replies != null)
            {
                allResponses.AddRange(response.Replies);
            }
            // Waits 200 ms only between batches; with a single batch there is no wait.
            if (i + 1 < chunks.Count)
            {
                Thread.Sleep(200);
            }
        }

        return allResponses;
    }

    /// <summary>
    /// Split a request list into batches of at most <paramref name="batchSize"/> items,
    /// extending the boundary so that any <c>DeleteText</c>/<c>InsertText</c> request
    /// always lives in the same batch as the next request. Slides orders those as
    /// "delete then re-insert" only when they execute together; splitting them across
    /// two batches loses the text between them (and the following edits drift
    /// further until the API returns "out of range").
    /// </summary>
    public static List<List<Request>> ChunkRequests(List<Request> requests, int batchSize)
    {
        // Static entry point that forwards to ChunkRequestsCore, so the chunking rule can be used
        // without an instance.
        return ChunkRequestsCore(requests, batchSize);
    }

    private static List<List<Request>> ChunkRequestsCore(List<Request> requests, int batchSize)
    {
        ThrowIf.Argument.IsNull(requests);
        // A batch size of zero or less would keep the loop below from advancing, so it is rejected
        // before any work.
        if (batchSize <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(batchSize));
        }

        List<List<Request>> result = new List<List<Request>>();
        int index = 0;
        while (index < requests.Count)
        {
            // The tentative end is capped at the list length, so the last batch may be smaller
            // than batchSize.
            int end = Math.Min(index + batchSize, requests.Count);
            // Moves the end forward while the last request taken is a DeleteText or InsertText. A
            // run of consecutive text edits therefore stays in one batch, which can exceed
            // batchSize. Example with batch size 2 and [A, Delete, Insert, B]: end starts at 2;
            // Delete is last, so end becomes 3; Insert is last, so end becomes 4, giving one batch
            // of all four.
            while (end < requests.Count && IsPairedWithNextRequest(requests[end - 1]))
            {
                end++;
            }
            // GetRange creates a new list for each batch while the request objects themselves are
            // shared with the input.
            result.Add(requests.GetRange(index, end - index));
            index = end;
        }
        return result;
    }

    /// <summary>
    /// Test whether <paramref name="r"/> must stay in the same batch as the request
    /// that follows it (only true for Slides' delete+insert text edits, which rely
    /// on Slides applying them in order against the post-edit text).
    /// </summary>
    private static bool IsPairedWithNextRequest(Request r)
    {
        // Either kind of text edit counts, so an InsertText also pulls the following request into
        // its batch.
        return r.DeleteText != null || r.InsertText != null;
    }

    /// <summary>
    /// Creates a clone of a text style with a replaced link URL.
    /// </summary>
    /// <param name="original">The original text style</param>
    /// <param name="newUrl">The new URL to set</param>
    /// <returns>A cloned text style with the new URL</returns>
    public static TextStyle CloneTextStyleWithLink(TextStyle original, string newUrl)
    {
        // Static entry point that forwards to the reflection-based clone below.
        return CloneTextStyleWithLinkCore(original, newUrl);
    }

    private static TextStyle CloneTextStyleWithLinkCore(TextStyle original, string newUrl)
    {
        // With a null original, the result carries only the new link.
        TextStyle result = new TextStyle();

        // Get author-settable properties using cached reflection list
        if (original != null)
        {
            // Null values are skipped, so unset properties stay unset. Non-null values are
            // assigned by reference, so nested objects such as colours are shared with the
            // original.
            foreach (var prop in textStylePropertiesCache)
            {
                var value = prop.GetValue(original);
                if (value != null)
                {
                    prop.SetValue(result, value);
                }
            }
        }

        // Set the new link URL
        result.Link = new Link { Url = newUrl };

        return result;
    }

    /// <summary>
    /// Processes a single page's elements for links.
    /// Recursively handles nested groups and table cells.
    /// </summary>
    public static List<Request> BuildUpdateRequestsForPage(
        IList<PageElement> pageElements,
        ILinkMappingProvider mappingProvider,
        LinkUpdateResult result,
        ILinkUrlScanner scanner)
    {
        // Static entry point that forwards to the recursive page walker.
        return BuildUpdateRequestsForPageCore(pageElements, mappingProvider, result, scanner);
    }

    /// <summary>
    /// Builds all Google Slides update requests to replace Google Drive links.
    /// </summary>
    /// <param name="presentation">The presentation to scan</param>
    /// <param name="mappingProvider">Provider for link mappings</param>
    /// <param name="result">Result accumulator for statistics</param>
    /// <returns>List of slides requests for batch update</returns>
    public static List<Request> BuildHyperlinkRequests(
        Presentation presentation,
        ILinkMappingProvider mappingProvider,
        LinkUpdateResult result,
        ILinkUrlScanner scanner)
    {
        // Static entry point that forwards to the traversal over every page type.
        return BuildHyperlinkRequestsCore(presentation, mappingProvider, result, scanner);
    }

    private static List<Request> BuildHyperlinkRequestsCore(
        Presentation presentation,
        ILinkMappingProvider mappingProvider,
        LinkUpdateResult result,
        ILinkUrlScanner scanner)
    {
        // Requests are appended in document order: each slide, then that slide's notes, then
        // layouts, then masters. ProcessInternal later reverses this order.
        List<Request> requests = new List<Request>();

        // Process regular slides
        if (presentation.Slides != null)
        {
            foreach (Page slide in presentation.Slides)
            {
                if (slide.PageElements != null)
                {
                    requests.AddRange(BuildUpdateRequestsForPage(
                        slide.PageElements, mappingProvider, result, scanner));
                }

                // Process speaker notes if present
                Page notesPage = slide.SlideProperties?.NotesPage;
                // Notes pages are reached only through a slide's SlideProperties, so notes of
                // layouts or masters are not visited.
                if (notesPage?.PageElements != null)
                {
                    requests.AddRange(BuildUpdateRequestsForPage(
                        notesPage.PageElements, mappingProvider, result, scanner));
                }
            }
        }

        // Process layouts
        if (presentation.Layouts != null)
        {
            foreach (Page layout in presentation.Layouts)
            {
                if (layout.PageElements != null)
                {
                    requests.AddRange(BuildUpdateRequestsForPage(
                        layout.PageElements, mappingProvider, result, scanner));
                }
            }
        }

        // Process masters
        if (presentation.Masters != null)
        {
            foreach (Page master in presentation.Masters)
            {
                if (master.PageElements != null)
                {
                    requests.AddRange(BuildUpdateRequestsForPage(
                        master.PageElements, mappingProvider, result, scanner));
                }
            }
        }

        return requests;
    }

    /// <summary>
    /// Walks one page's elements. Each element is checked independently for group children, shape
    /// text, table text and shape, image and line links, so one element can contribute several
    /// requests.
    /// </summary>
    private static List<Request> BuildUpdateRequestsForPageCore(
        IList<PageElement> pageElements,
        ILinkMappingProvider mappingProvider,
        LinkUpdateResult result,
        ILinkUrlScanner scanner)
    {
        List<Request> requests = new List<Request>();

        foreach (PageElement element in pageElements)
        {
            // Recurse into grouped elements
            if (element.ElementGroup?.Children != null)
            {
                // Group children are handled before the group's own text and links, so their
                // requests come first in the list.
                requests.AddRange(BuildUpdateRequestsForPageCore(
                    element.ElementGroup.Children, mappingProvider, result, scanner));
            }

            // Text runs in shapes
            if (element.Shape?.Text?.TextElements != null)
            {
                // Shape text is passed with a null cell location, which marks it as shape text
                // rather than table text.
                requests.AddRange(BuildUpdateRequestsForTextElements(
                    element.ObjectId,
                    element.Shape.Text.TextElements,
                    mappingProvider,
                    result,
                    scanner,
                    null));
            }

            // Text runs in table cells
            if (element.Table?.TableRows != null)
            {
                // Row and column indices come from list positions. A row with null cells is
                // skipped but still counts toward later row indices.
                for (int rowIndex = 0; rowIndex < element.Table.TableRows.Count; rowIndex++)
                {
                    TableRow row = element.Table.TableRows[rowIndex];
                    if (row.TableCells == null)
                    {
                        continue;
                    }
                    for (int columnIndex = 0; columnIndex < row.TableCells.Count; columnIndex++)
                    {
                        TableCell cell = row.TableCells[columnIndex];
                        if (cell.Text?.TextElements != null)
                        {
                            // The zero-based position of the cell within its table, passed along
                            // with the table's object ID.
                            TableCellLocation cellLocation = new TableCellLocation
                            {
                                RowIndex = rowIndex,
                                ColumnIndex = columnIndex
                            };
                            requests.AddRange(BuildUpdateRequestsForTextElements(
                                element.ObjectId,
                                cell.Text.TextElements,
                                mappingProvider,
                                result,
                                scanner,
                                cellLocation));
                        }
                    }
                }
            }

            // Hyperlinked shapes (element-level link URL)
            const string linkedShapeField = "link";
            string shapeLink = element.Shape?.ShapeProperties?.Link?.Url;
            if (shapeLink != null)
            {
                // The lambda receives the new URL and object ID and is called only when a
                // replacement is decided.
                TryReplaceElementLink(
                    shapeLink,
                    element.ObjectId,
                    mappingProvider,
                    result,
                    (url, oid) => new Request
                    {
                        UpdateShapeProperties = new UpdateShapePropertiesRequest
                        {
                            ObjectId = oid,
                            ShapeProperties = new ShapeProperties
                            {
                                Link = new Link { Url = url }
                            },
                            Fields = linkedShapeField
                        }
                    },
                    requests,
                    scanner);
            }

            // Hyperlinked images
            const string linkedImageField = "link";
            string imageLink = element.Image?.ImageProperties?.Link?.Url;
            if (imageLink != null)
            {
                // Same flow as for shapes, but the request is an UpdateImagePropertiesRequest.
                TryReplaceElementLink(
                    imageLink,
                    element.ObjectId,
                    mappingProvider,
                    result,
                    (url, oid) => new Request
                    {
                        UpdateImageProperties = new UpdateImagePropertiesRequest
                        {
                            ObjectId = oid,
                            ImageProperties = new ImageProperties
                            {
                                Link = new Link { Url = url }
                            },
                            Fields = linkedImageField
                        }
                    },
                    requests,
                    scanner);
            }

            // Hyperlinked lines
            const string linkedLineField = "link";
            string lineLink = element.Line?.LineProperties?.Link?.Url;
            if (lineLink != null)
            {
                // Same flow again for lines, through an UpdateLinePropertiesRequest.
                TryReplaceElementLink(
                    lineLink,
                    element.ObjectId,
                    mappingProvider,
                    result,
                    (url, oid) => new Request
                    {
                        UpdateLineProperties = new UpdateLinePropertiesRequest
                        {
                            ObjectId = oid,
                            LineProperties = new LineProperties
                            {
                                Link = new Link { Url = url }
                            },
                            Fields = linkedLineField
                        }
                    },
                    requests,
                    scanner);
            }
        }

        return requests;
    }

    /// <summary>
    /// Decides whether one element-level link is replaced, updates the counters and adds at most
    /// one request built by buildRequest.
    /// </summary>
    private static void TryReplaceElementLink(
        string currentUrl,
        string objectId,
        ILinkMappingProvider mappingProvider,
        LinkUpdateResult result,
        Func<string, string, Request> buildRequest,
        List<Request> requests,
        ILinkUrlScanner scanner)
    {
        if (string.IsNullOrEmpty(currentUrl))
        {
            return;
        }

        string sourceKey;
        // URLs the scanner does not recognise are ignored and not counted as scanned, which is
        // unlike pass A, where every match counts.
        if (!scanner.TryExtractSourceKey(currentUrl, out sourceKey))
        {
            return;
        }

        // In this path the scanned count and the Drive-link count always rise together.
        result.TotalLinksScanned++;
        result.GoogleDriveLinksFound++;

        DocumentMappingEntry entry;
        if (!mappingProvider.TryGetMapping(sourceKey, out entry))
        {
            // A key with no mapping that is already a destination ID counts as already replaced;
            // any other key is recorded as unmapped.
            if (mappingProvider.IsDestinationId(sourceKey))
            {
                result.RecordAlreadyReplaced(sourceKey);
                return;
            }
            result.RecordUnmapped(sourceKey);
            return;
        }

        string newUrl = scanner.BuildDestinationUrl(currentUrl, sourceKey, entry.DestinationId);
        // Ordinal comparison. A destination URL identical to the current one is counted as already
        // replaced and produces no request.
        if (string.Equals(newUrl, currentUrl, StringComparison.Ordinal))
        {
            result.RecordAlreadyReplaced(sourceKey);
            return;
        }

        // Here MappingsMatched rises only when a request is added, whereas pass A counts a match
        // before checking whether the URL changes.
        result.MappingsMatched++;
        result.RecordReplacement(entry.MimeType);
        requests.Add(buildRequest(newUrl, objectId));

        logger.Debug("Replacing element-level link on {ObjectId}: {Old} -> {New}", objectId, currentUrl, newUrl);
    }

    /// <summary>
    /// Scans plain text on the slides (including text boxes, slides, notes, and master layouts) to replace raw plain-text URLs.
    /// </summary>
    public static List<Request> BuildTextReplacementRequests(
        Presentation presentation,
        ILinkMappingProvider mappingProvider,
        LinkUpdateResult result,
        ILinkUrlScanner scanner)
    {
        // Static entry point that forwards to pass A's scanner.
        return BuildTextReplacementRequestsCore(presentation, mappingProvider, result, scanner);
    }

    private static List<Request> BuildTextReplacementRequestsCore(
        Presentation presentation,
        ILinkMappingProvider mappingProvider,
        LinkUpdateResult result,
        ILinkUrlScanner scanner)
    {
        List<Request> requests = new List<Request>();
        // Without slides no text is gathered, so layouts and masters are also skipped here.
        if (presentation.Slides == null) return requests;

        // Text from every page is gathered into one string in the same page order that pass B
        // uses, and the scanner then searches that string.
        StringBuilder sb = new StringBuilder();
        foreach (Page slide in presentation.Slides)
        {
            if (slide.PageElements != null)
            {
                AppendSlideText(sb, slide.PageElements);
            }

            Page notesPage = slide.SlideProperties?.NotesPage;
            if (notesPage?.PageElements != null)
            {
                AppendSlideText(sb, notesPage.PageElements);
            }
        }

        if (presentation.Layouts != null)
        {
            foreach (Page layout in presentation.Layouts)
            {
                if (layout.PageElements != null)
                {
                    AppendSlideText(sb, layout.PageElements);
                }
            }
        }

        if (presentation.Masters != null)
        {
            foreach (Page master in presentation.Masters)
            {
                if (master.PageElements != null)
                {
                    AppendSlideText(sb, master.PageElements);
                }
            }
        }

        string fullText = sb.ToString();
        // ReplaceAllText changes every occurrence in the presentation, so each distinct raw match
        // needs only one request; this set stops duplicates.
        HashSet<string> matchedUrls = new HashSet<string>();
        foreach (UrlMatch match in scanner.EnumerateMatches(fullText))
        {
            string originalUrl = match.RawMatch;
            bool alreadyMatched = matchedUrls.Contains(originalUrl);

            string trimmedUrl = match.TrimmedUrl;
            // The suffix is the part of RawMatch after the trimmed URL's length and is added back
            // to the replacement. Example: raw "…/d/abc)." with trimmed "…/d/abc" gives the suffix
            // ")."
            string suffix = originalUrl.Length > trimmedUrl.Length ? originalUrl.Substring(trimmedUrl.Length) : string.Empty;

            // Every match is counted here, including those the scanner gives no source key.
            result.TotalLinksScanned++;

            string sourceKey = match.SourceKey;
            if (sourceKey == null) continue;
            result.GoogleDriveLinksFound++;
            // Only matches that have a source key get this far and are marked as counted.
            result.MarkCounted(sourceKey);

            DocumentMappingEntry entry;
            if (!mappingProvider.TryGetMapping(sourceKey, out entry))
            {
                if (mappingProvider.IsDestinationId(sourceKey))
                {
                    result.RecordAlreadyReplaced(sourceKey);
                }
                else
                {
                    result.RecordUnmapped(sourceKey);
                }
                continue;
            }

            // Counted before the equality check, so a match whose URL would not change still adds
            // to MappingsMatched.
            result.MappingsMatched++;
            string newUrl = scanner.BuildDestinationUrl(trimmedUrl, sourceKey, entry.DestinationId);
            // An unchanged URL is skipped and is not recorded as already replaced.
            if (newUrl == trimmedUrl) continue;

            // Counted for every occurrence, including repeats of a raw string that already has a
            // request.
            result.RecordReplacement(entry.MimeType);

            if (!alreadyMatched)
            {
                matchedUrls.Add(originalUrl);
                logger.Debug("Adding ReplaceAllText for plain text URL in slides: {OldUrl} -> {NewUrl}", originalUrl, newUrl + suffix);
                // MatchCase is true, so only text with the exact casing of the raw match is
                // replaced.
                requests.Add(new Request
                {
                    ReplaceAllText = new ReplaceAllTextRequest
                    {
                        ContainsText = new SubstringMatchCriteria
                        {
                            Text = originalUrl,
                            MatchCase = true
                        },
                        ReplaceText = newUrl + suffix
                    }
                });
            }
        }

        if (requests.Count > 0)
        {
            logger.Info("Found {Count} plain text URL(s) to replace in presentation", requests.Count);
        }

        return requests;
    }

    /// <summary>
    /// Uses the same traversal as pass B (groups, shape text, table cells) but collects text into
    /// one buffer instead of building requests.
    /// </summary>
    private static void AppendSlideText(StringBuilder sb, IList<PageElement> pageElements)
    {
        foreach (PageElement element in pageElements)
        {
            if (element.ElementGroup?.Children != null)
            {
                AppendSlideText(sb, element.ElementGroup.Children);
            }

            if (element.Shape?.Text?.TextElements != null)
            {
                foreach (TextElement textElement in element.Shape.Text.TextElements)
                {
                    // Skip already linked text to avoid double scanning links that Pass B will handle
                    if (textElement.TextRun?.Style?.Link?.Url == null && textElement.TextRun?.Content != null)
                    {
                        sb.Append(textElement.TextRun.Content);
                    }
                }
            }

            if (element.Table?.TableRows != null)
            {
                foreach (TableRow row in element.Table.TableRows)
                {
                    if (row.TableCells != null)
                    {
                        foreach (TableCell cell in row.TableCells)
                        {
                            if (cell.Text?.TextElements != null)
                            {
                                foreach (TextElement textElement in cell.Text.TextElements)
                                {
                                    // Table cells follow the same rule as shape text, in row order
                                    // and then cell order.
                                    if (textElement.TextRun?.Style?.Link?.Url == null && textElement.TextRun?.Content != null)
                                    {
                                        sb.Append(textElement.TextRun.Content);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
