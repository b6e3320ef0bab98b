using System;
using Range = global::Google.Apis.Docs.v1.Data.Range;
using System.Collections.Generic;
using Google.Apis.Docs.v1.Data;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.LinkParser
{
    /// <summary>
    /// The other half of GoogleDocsLinkProcessor: the run of one document (plain-text pass, then
    /// hyperlink pass) and the requests that repoint one linked text run.
    /// </summary>
    public partial class GoogleDocsLinkProcessor
    {
        private LinkUpdateResult ProcessDocument(string documentId)
        {
            var doc = FetchDocument(documentId);
            var counts = CountTabletContext(doc);
            Log.Debug("Document {DocumentId}: {Body} body elements, {Headers} headers, {Footers} footers, {Footnotes} footnotes, {Tabs} tabs",
                documentId, counts.Body, counts.Headers, counts.Footers, counts.Footnotes, counts.Tabs);

            var result = new LinkUpdateResult();

            // Pass A: plain-text URLs. Replacements of another length move the indices, so the
            // document is read again before the hyperlink pass.
            var textRequests = BuildTextReplacementRequests(doc, mappingProvider, result, scanner);
            if (textRequests.Count > 0)
            {
                ExecuteBatchRequests(textRequests, documentId);
                doc = FetchDocument(documentId);
            }

            // Pass B: linked runs. Each run's requests were built last-first, and the whole list is
            // reversed, so runs are edited from the end of the document backwards and an edit never
            // moves the indices of one still to come.
            var linkRequests = BuildHyperlinkRequests(doc, mappingProvider, result, scanner);
            if (linkRequests.Count > 0)
            {
                linkRequests.Reverse();
                Log.Info("Updating {Count} hyperlinks in document: {DocumentId}", linkRequests.Count, documentId);
                ExecuteBatchRequests(linkRequests, documentId);
            }

            return result;
        }

        /// <summary>
        /// Builds, for each text run (also inside tables) linking a mapped source file, a request
        /// giving it the destination link; a run whose text is the old address itself also has
        /// that text replaced by the new one. A run's requests are listed last-first (see
        /// ProcessDocument).
        /// </summary>
        public static List<Request> BuildUpdateRequestsForElements(
            IList<StructuralElement> elements,
            string tabId,
            string segmentId,
            ILinkMappingProvider mappingProvider,
            LinkUpdateResult result,
            ILinkUrlScanner scanner)
        {
            var requests = new List<Request>();
            foreach (var element in elements)
            {
                if (element.Paragraph?.Elements != null)
                {
                    foreach (var pe in element.Paragraph.Elements)
                    {
                        AddRunRequests(pe, tabId, segmentId, mappingProvider, result, scanner, requests);
                    }
                }

                if (element.Table?.TableRows != null)
                {
                    foreach (var row in element.Table.TableRows)
                    {
                        foreach (var cell in row.TableCells ?? new List<TableCell>())
                        {
                            if (cell.Content != null)
                            {
                                requests.AddRange(BuildUpdateRequestsForElements(cell.Content, tabId, segmentId, mappingProvider, result, scanner));
                            }
                        }
                    }
                }
            }

            return requests;
        }

        private static void AddRunRequests(ParagraphElement pe, string tabId, string segmentId, ILinkMappingProvider mappingProvider,
            LinkUpdateResult result, ILinkUrlScanner scanner, List<Request> requests)
        {
            var url = pe.TextRun?.TextStyle?.Link?.Url;
            if (string.IsNullOrEmpty(url) || pe.StartIndex == null || pe.EndIndex == null
                || !scanner.TryExtractSourceKey(url, out var sourceKey))
            {
                return;
            }

            result.TotalLinksScanned++;
            result.GoogleDriveLinksFound++;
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

                return;
            }

            var newUrl = scanner.BuildDestinationUrl(url, sourceKey, mapping.DestinationId);
            if (string.Equals(newUrl, url, StringComparison.Ordinal))
            {
                result.RecordAlreadyReplaced(sourceKey);
                return;
            }

            result.MappingsMatched++;
            result.RecordReplacement(mapping.MimeType);

            int start = pe.StartIndex.Value, end = pe.EndIndex.Value;
            var text = pe.TextRun.Content ?? string.Empty;
            // A run whose text is the address shows the new address; a run ending a paragraph keeps
            // its newline.
            var showsUrl = string.Equals(text.TrimEnd('\n'), url, StringComparison.Ordinal);
            if (showsUrl)
            {
                end = start + url.Length;
            }

            requests.Add(new Request
            {
                UpdateTextStyle = new UpdateTextStyleRequest
                {
                    Range = new Range { StartIndex = start, EndIndex = showsUrl ? start + newUrl.Length : end, SegmentId = segmentId, TabId = tabId },
                    TextStyle = CloneTextStyleWithLink(pe.TextRun.TextStyle, newUrl),
                    Fields = showsUrl ? "*" : "link"
                }
            });
            if (showsUrl)
            {
                requests.Add(new Request
                {
                    InsertText = new InsertTextRequest
                    {
                        Location = new Location { Index = start, SegmentId = segmentId, TabId = tabId },
                        Text = newUrl
                    }
                });
                requests.Add(new Request
                {
                    DeleteContentRange = new DeleteContentRangeRequest
                    {
                        Range = new Range { StartIndex = start, EndIndex = end, SegmentId = segmentId, TabId = tabId }
                    }
                });
            }

            Log.Debug("Replacing hyperlink at {Start}: {OldUrl} -> {NewUrl}", start, url, newUrl);
        }
    }
}
