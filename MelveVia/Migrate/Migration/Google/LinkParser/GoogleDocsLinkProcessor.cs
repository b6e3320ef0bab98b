/*
 * Rewrites Google Drive links inside a Google Docs document through the Docs API. Process wraps
 * ProcessDocument so any exception becomes a failed LinkUpdateResult instead of propagating.
 * FetchDocument loads every tab's content, and two builders turn it into requests:
 * BuildHyperlinkRequests walks each tab depth-first into its body, headers, footers and footnotes,
 * and BuildTextReplacementRequests scans the unlinked text for bare URLs and emits one
 * ReplaceAllText per distinct match. ExecuteBatchRequests sends requests in chunks from
 * ChunkRequests, which never separates a DeleteContentRange or InsertText request from the request
 * after it. The builders share one LinkUpdateResult, whose counters each of them increments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using Google.Apis.Docs.v1;
using Google.Apis.Docs.v1.Data;
using Google.Apis.Requests;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.Google.LinkParser
{
    public partial class GoogleDocsLinkProcessor
    {
        private static readonly Logger Log = LogManager.GetLogger("GoogleDocsLinkProcessor");

        // Readable and writable TextStyle properties copied when cloning a style; Link is set fresh and
        // ETag is not copied.
        private static readonly PropertyInfo[] TextStylePropertiesToClone = typeof(TextStyle).GetProperties()
            .Where(prop => prop.CanRead && prop.CanWrite && prop.Name != "Link" && prop.Name != "ETag")
            .ToArray();

        private readonly DocsService docsService;
        private readonly ILinkMappingProvider mappingProvider;
        private readonly Configuration configuration;
        private readonly ILinkUrlScanner scanner;

        public GoogleDocsLinkProcessor(DocsService docsService, ILinkMappingProvider mappingProvider,
            Configuration configuration, ILinkUrlScanner scanner)
        {
            // Only the scanner is checked for null here; the service, mapping provider and
            // configuration are stored as given.
            ThrowIf.Argument.IsNull(scanner, nameof(scanner));
            this.docsService = docsService;
            this.mappingProvider = mappingProvider;
            this.configuration = configuration;
            this.scanner = scanner;
        }

        /// <summary>
        /// Updates the links in the document; failures are logged and returned as a failed result.
        /// </summary>
        public LinkUpdateResult Process(string documentId)
        {
            try
            {
                // ProcessDocument's exceptions stop here, so a caller of Process gets a result
                // object in every case and must check Failed rather than catch.
                return ProcessDocument(documentId);
            }
            catch (Exception e)
            {
                Log.Error(e, "Link update failed for file {FileId}", documentId);
                // Only the exception message is kept in the result; the full exception goes to the
                // log line above.
                return new LinkUpdateResult { Failed = true, FailureReason = e.Message };
            }
        }

        /// <summary>
        /// Send batchUpdate requests in chunks, each executed with retries.
        /// </summary>
        private List<Response> ExecuteBatchRequests(List<Request> requests, string documentId)
        {
            var allResponses = new List<Response>();
            // Chunks hold 500 requests unless ChunkRequests extends one to keep a delete/insert
            // run together.
            var chunks = ChunkRequests(requests, 500);

            for (int i = 0; i < chunks.Count; i++)
            {
                var batchRequest = new BatchUpdateDocumentRequest
                {
                    Requests = chunks[i]
                };

                // Each chunk is its own batchUpdate call, sent in list order, so the document
                // already reflects one chunk's edits when the next is sent.
                var response = docsService.Documents.BatchUpdate(batchRequest, documentId)
                    .ExecuteWithRetry(configuration);

                // A chunk whose response or Replies is null adds nothing, so the returned list can
                // be shorter than the number of requests sent.
                if (response?.Replies != null)
                {
                    allResponses.AddRange(response.Replies);
                }

                // Brief pause between chunks
                if (i + 1 < chunks.Count)
                {
                    // The sleep runs only between chunks, so three chunks give two pauses
                    // totalling 400 ms and a single chunk gives none.
                    System.Threading.Thread.Sleep(200);
                }
            }

            return allResponses;
        }

        /// <summary>
        /// Splits a request list into API-safe chunks, keeping Delete+Insert pairs together.
        /// </summary>
        public static List<List<Request>> ChunkRequests(List<Request> requests, int batchSize)
        {
            ThrowIf.Argument.IsNull(requests, nameof(requests));
            // Zero or negative sizes are rejected because the outer loop would never advance idx.
            if (batchSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(batchSize));
            }

            var chunks = new List<List<Request>>();
            int idx = 0;

            while (idx < requests.Count)
            {
                // Start from a full chunk, or the remainder at the end: with 1200 requests and
                // size 500 the first candidate end is 500.
                int chunkEnd = Math.Min(idx + batchSize, requests.Count);

                // Keep Delete+Insert pairs together: extend the chunk while its last request
                // is a DeleteContentRange or an InsertText
                while (chunkEnd < requests.Count && IsDeletePart(requests[chunkEnd - 1]))
                {
                    chunkEnd++;
                }

                // Chunks are never empty, and an empty input list yields an empty chunk list.
                chunks.Add(requests.GetRange(idx, chunkEnd - idx));
                idx = chunkEnd;
            }

            return chunks;
        }

        /// <summary>
        /// Any request carrying a DeleteContentRange or InsertText counts, whatever is beside it in
        /// the list.
        /// </summary>
        private static bool IsDeletePart(Request request)
        {
            // A request that is part of a delete-insert pair
            return request.DeleteContentRange != null || request.InsertText != null;
        }

        /// <summary>
        /// Clones text style properties (bold, italic, etc.) and adds a new link URL.
        /// </summary>
        public static TextStyle CloneTextStyleWithLink(TextStyle original, string newUrl)
        {
            // A fresh TextStyle is built so the original passed in is left unmodified.
            var newStyle = new TextStyle();

            // With a null original, the result carries only the new link.
            if (original != null)
            {
                // Copy every writable property except Link and ETag (Link is set fresh below).
                foreach (var prop in TextStylePropertiesToClone)
                {
                    object value = prop.GetValue(original);
                    // Null properties are skipped, so the new style leaves them unset instead of
                    // writing explicit nulls.
                    if (value != null)
                    {
                        // Reference-typed values are assigned as the same objects, so nested style
                        // objects are shared with the original.
                        prop.SetValue(newStyle, value);
                    }
                }
            }

            // Link always comes last and from newUrl, whatever the original link was.
            newStyle.Link = new Link { Url = newUrl };
            return newStyle;
        }

        /// <summary>
        /// Fetches the document bodies (and all header/footer/footnote containers) for every tab in the
        /// target doc. Without <c>includeTabsContent=true</c>, <c>document.body</c>/<c>document.headers</c>
        /// etc. are null on any document that has tabs.
        /// </summary>
        private Document FetchDocument(string documentId)
        {
            var getRequest = docsService.Documents.Get(documentId);
            getRequest.IncludeTabsContent = true;
            // The fetch goes through ExecuteWithRetry with the same configuration as the batch
            // updates.
            return getRequest.ExecuteWithRetry(configuration);
        }

        /// <summary>
        /// Builds the full set of hyperlink update requests for a document. Walks every tab (and nested
        /// child tab) so hyperlinks inside tabs are scanned too.
        /// </summary>
        public static List<Request> BuildHyperlinkRequests(Document doc, ILinkMappingProvider mappingProvider,
            LinkUpdateResult result, ILinkUrlScanner scanner)
        {
            var requests = new List<Request>();

            // When tabs are present only the tab tree is walked; the document-level Body, Headers,
            // Footers and Footnotes are not read in that case.
            if (doc.Tabs != null && doc.Tabs.Count > 0)
            {
                foreach (var tab in doc.Tabs)
                {
                    requests.AddRange(BuildHyperlinkRequestsForTab(tab, mappingProvider, result, scanner));
                }
            }
            else
            {
                // No tabs in this doc, walk the document's own containers directly.
                requests.AddRange(BuildHyperlinkRequestsForDocumentTab(
                    doc.Body?.Content,
                    doc.Headers,
                    doc.Footers,
                    doc.Footnotes,
                    null,
                    mappingProvider, result, scanner));
            }

            return requests;
        }

        private static List<Request> BuildHyperlinkRequestsForTab(Tab tab, ILinkMappingProvider mappingProvider,
            LinkUpdateResult result, ILinkUrlScanner scanner)
        {
            var requests = new List<Request>();
            // A tab without TabProperties passes a null tab id, the same value used for documents
            // without tabs.
            string tabId = tab.TabProperties?.TabId;
            var documentTab = tab.DocumentTab;
            // A tab with no DocumentTab adds no requests of its own but its child tabs are still
            // walked.
            if (documentTab != null)
            {
                requests.AddRange(BuildHyperlinkRequestsForDocumentTab(
                    documentTab.Body?.Content,
                    documentTab.Headers,
                    documentTab.Footers,
                    documentTab.Footnotes,
                    tabId,
                    mappingProvider, result, scanner));
            }

            if (tab.ChildTabs != null)
            {
                // Recursion is depth-first: a parent's requests precede all of its children's, in
                // ChildTabs order.
                foreach (var child in tab.ChildTabs)
                {
                    requests.AddRange(BuildHyperlinkRequestsForTab(child, mappingProvider, result, scanner));
                }
            }

            return requests;
        }

        private static List<Request> BuildHyperlinkRequestsForDocumentTab(
            IList<StructuralElement> body,
            IDictionary<string, Header> headers,
            IDictionary<string, Footer> footers,
            IDictionary<string, Footnote> footnotes,
            string tabId,
            ILinkMappingProvider mappingProvider,
            LinkUpdateResult result,
            ILinkUrlScanner scanner)
        {
            var requests = new List<Request>();

            // Requests come out in a fixed order: body, then every header, footer and footnote in
            // dictionary enumeration order.
            if (body != null)
            {
                // Body content passes null as the third argument, while headers, footers and
                // footnotes pass their dictionary key there.
                requests.AddRange(BuildUpdateRequestsForElements(body, tabId, null, mappingProvider, result, scanner));
            }

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // Entries with a null value or null Content are skipped rather than failing
                    // the whole tab.
                    if (header.Value?.Content != null)
                    {
                        requests.AddRange(BuildUpdateRequestsForElements(header.Value.Content, tabId, header.Key, mappingProvider, result, scanner));
                    }
                }
            }

            if (footers != null)
            {
                foreach (var footer in footers)
                {
                    if (footer.Value?.Content != null)
                    {
                        requests.AddRange(BuildUpdateRequestsForElements(footer.Value.Content, tabId, footer.Key, mappingProvider, result, scanner));
                    }
                }
            }

            if (footnotes != null)
            {
                foreach (var footnote in footnotes)
                {
                    if (footnote.Value?.Content != null)
                    {
                        requests.AddRange(BuildUpdateRequestsForElements(footnote.Value.Content, tabId, footnote.Key, mappingProvider, result, scanner));
                    }
                }
            }

            return requests;
        }

        /// <summary>
        /// Diagnostic counters: the number of body elements and header/footer/footnote containers
        /// across the document, and the number of tabs walked.
        /// </summary>
        private static (int Body, int Headers, int Footers, int Footnotes, int Tabs) CountTabletContext(
            Document doc)
        {
            // Tabs stays 0 for a document without tabs, since only CountTab increments it.
            int body = 0, headers = 0, footers = 0, footnotes = 0, tabs = 0;
            if (doc.Tabs != null && doc.Tabs.Count > 0)
            {
                foreach (var tab in doc.Tabs)
                {
                    CountTab(tab, ref body, ref headers, ref footers, ref footnotes, ref tabs);
                }
            }
            else
            {
                // Body counts structural elements, while the other three count container entries,
                // not their elements.
                body += doc.Body?.Content?.Count ?? 0;
                headers += doc.Headers?.Count ?? 0;
                footers += doc.Footers?.Count ?? 0;
                footnotes += doc.Footnotes?.Count ?? 0;
            }
            return (body, headers, footers, footnotes, tabs);
        }

        private static void CountTab(Tab tab, ref int body, ref int headers, ref int footers,
            ref int footnotes, ref int tabs)
        {
            // Every tab, nested or not, adds one, including tabs with no DocumentTab.
            tabs++;
            var documentTab = tab.DocumentTab;
            if (documentTab != null)
            {
                body += documentTab.Body?.Content?.Count ?? 0;
                headers += documentTab.Headers?.Count ?? 0;
                footers += documentTab.Footers?.Count ?? 0;
                footnotes += documentTab.Footnotes?.Count ?? 0;
            }

            if (tab.ChildTabs != null)
            {
                foreach (var child in tab.ChildTabs)
                {
                    CountTab(child, ref body, ref headers, ref footers, ref footnotes, ref tabs);
                }
            }
        }

        /// <summary>
        /// Extracts all plain text from a document across all tabs, headers, footers, and footnotes,
        /// skipping linked text segments (already handled by hyperlink pass).
        /// </summary>
        private static string BuildPlainTextFromDocument(Document doc)
        {
            // All text is appended with no separator between runs, elements or containers.
            var sb = new StringBuilder();

            if (doc.Tabs != null && doc.Tabs.Count > 0)
            {
                foreach (var tab in doc.Tabs)
                {
                    AppendPlainTextFromTab(sb, tab);
                }
            }
            else
            {
                // Containers are visited in the same order as the hyperlink pass: body, headers,
                // footers, footnotes.
                AppendPlainTextFromContainers(sb, doc.Body?.Content, doc.Headers, doc.Footers, doc.Footnotes);
            }

            return sb.ToString();
        }

        private static void AppendPlainTextFromTab(StringBuilder sb, Tab tab)
        {
            var documentTab = tab.DocumentTab;
            if (documentTab != null)
            {
                AppendPlainTextFromContainers(sb, documentTab.Body?.Content, documentTab.Headers,
                    documentTab.Footers, documentTab.Footnotes);
            }

            if (tab.ChildTabs != null)
            {
                foreach (var child in tab.ChildTabs)
                {
                    AppendPlainTextFromTab(sb, child);
                }
            }
        }

        private static void AppendPlainTextFromContainers(StringBuilder sb,
            IList<StructuralElement> body,
            IDictionary<string, Header> headers,
            IDictionary<string, Footer> footers,
            IDictionary<string, Footnote> footnotes)
        {
            if (body != null)
            {
                AppendPlainTextFromElements(sb, body);
            }

            if (headers != null)
            {
                foreach (var header in headers.Values)
                {
                    if (header.Content != null)
                    {
                        AppendPlainTextFromElements(sb, header.Content);
                    }
                }
            }

            if (footers != null)
            {
                foreach (var footer in footers.Values)
                {
                    if (footer.Content != null)
                    {
                        AppendPlainTextFromElements(sb, footer.Content);
                    }
                }
            }

            if (footnotes != null)
            {
                foreach (var footnote in footnotes.Values)
                {
                    if (footnote.Content != null)
                    {
                        AppendPlainTextFromElements(sb, footnote.Content);
                    }
                }
            }
        }

        private static void AppendPlainTextFromElements(StringBuilder sb, IList<StructuralElement> elements)
        {
            foreach (var element in elements)
            {
                if (element.Paragraph != null)
                {
                    foreach (var pe in element.Paragraph.Elements)
                    {
                        // Skip text that is already linked — handled by hyperlink pass
                        if (pe.TextRun?.TextStyle?.Link?.Url != null)
                        {
                            continue;
                        }

                        // Runs with no TextRun, such as non-text paragraph elements, contribute
                        // nothing.
                        if (pe.TextRun?.Content != null)
                        {
                            sb.Append(pe.TextRun.Content);
                        }
                    }
                }

                // Table cells are walked recursively, so nested tables are flattened into the same
                // text; element types other than paragraphs and tables add nothing.
                if (element.Table?.TableRows != null)
                {
                    foreach (var row in element.Table.TableRows)
                    {
                        if (row.TableCells != null)
                        {
                            foreach (var cell in row.TableCells)
                            {
                                if (cell.Content != null)
                                {
                                    AppendPlainTextFromElements(sb, cell.Content);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the entire document for plain text Google URLs (those not wrapped in hyperlinks)
        /// and returns ReplaceAllText requests for each one.
        /// </summary>
        public static List<Request> BuildTextReplacementRequests(Document doc, ILinkMappingProvider mappingProvider, LinkUpdateResult result, ILinkUrlScanner scanner)
        {
            var requests = new List<Request>();

            // The scan works on one combined string, so a URL is found once per occurrence
            // anywhere in the document.
            string allText = BuildPlainTextFromDocument(doc);
            // Holds raw matches that already produced a request; ReplaceAllText changes every
            // occurrence, so one request per distinct string is enough.
            var seenUrls = new HashSet<string>();
            foreach (var match in scanner.EnumerateMatches(allText))
            {
                string matchValue = match.RawMatch;
                // Computed before the counters run, so a repeat still updates the statistics below
                // but is stopped before adding a second request.
                bool counted = seenUrls.Contains(matchValue);
                string trimmed = match.TrimmedUrl;
                // Whatever the scanner trimmed off the end is kept and re-appended: raw "…/edit."
                // with trimmed "…/edit" gives suffix ".", so the replacement keeps the full stop.
                string suffix = matchValue.Length > trimmed.Length
                    ? matchValue.Substring(trimmed.Length) : string.Empty;

                // Every match is counted here, including repeats and matches with no source key.
                result.TotalLinksScanned++;
                string sourceKey = match.SourceKey;
                // A null key means the scanner could not extract a source identifier, so the match
                // is scanned but not treated as a Drive link.
                if (sourceKey == null)
                {
                    continue;
                }

                result.GoogleDriveLinksFound++;
                result.MarkCounted(sourceKey);
                // Without a mapping, a key that is already a destination id is recorded as already
                // replaced, and anything else as unmapped.
                if (!mappingProvider.TryGetMapping(sourceKey, out var mapping))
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

                result.MappingsMatched++;

                // If the rebuilt URL equals the trimmed one nothing would change, so no
                // replacement is recorded and no request is sent.
                string newUrl = scanner.BuildDestinationUrl(trimmed, sourceKey, mapping.DestinationId);
                if (newUrl == trimmed)
                {
                    continue;
                }

                // Recorded for every occurrence that would change, so two copies of one URL count
                // twice while producing a single request.
                result.RecordReplacement(mapping.MimeType);

                if (counted)
                {
                    continue;
                }

                // Only replaceable matches enter the set, so repeats of unmapped URLs run through
                // the checks again each time.
                seenUrls.Add(matchValue);
                Log.Debug("Adding ReplaceAllText for plain text URL: {OldUrl} -> {NewUrl}",
                    matchValue, newUrl + suffix);
                requests.Add(new Request
                {
                    ReplaceAllText = new ReplaceAllTextRequest
                    {
                        ContainsText = new SubstringMatchCriteria
                        {
                            Text = matchValue,
                            MatchCase = true
                        },
                        ReplaceText = newUrl + suffix
                    }
                });
            }

            // Logged only when at least one request was built.
            if (requests.Count > 0)
            {
                Log.Info("Found {Count} plain text URL(s) to replace in document", requests.Count);
            }

            return requests;
        }

        /// <summary>
        /// Walks structural elements and builds update requests for links pointing at Google Drive files.
        /// </summary>
        public static List<Request> BuildUpdateRequestsForElements(
            IList<StructuralElement> elements,
            ILinkMappingProvider mappingProvider,
            LinkUpdateResult result,
            ILinkUrlScanner scanner)
        {
            // Convenience form that passes null for both the tab id and the container key, as for
            // a document body outside tabs.
            return BuildUpdateRequestsForElements(elements, null, null, mappingProvider, result, scanner);
        }
    }
}
