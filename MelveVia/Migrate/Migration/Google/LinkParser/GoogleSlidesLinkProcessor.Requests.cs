using System;
using Range = global::Google.Apis.Slides.v1.Data.Range;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Slides.v1.Data;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

/// <summary>
/// The other half of GoogleSlidesLinkProcessor: the requests that repoint one linked text run, and
/// the check of the plain-text pass's replies.
/// </summary>
public partial class GoogleSlidesLinkProcessor
{
    /// <summary>
    /// Builds, for each text run of an object (or of one table cell) linking a mapped source file,
    /// a request giving it the destination link; a run whose text is the old address itself also
    /// has that text replaced. A run's requests are listed last-first, as ProcessInternal reverses
    /// the whole list.
    /// </summary>
    private static List<Request> BuildUpdateRequestsForTextElements(
        string objectId,
        IList<TextElement> textElements,
        ILinkMappingProvider mappingProvider,
        LinkUpdateResult result,
        ILinkUrlScanner scanner,
        TableCellLocation cellLocation)
    {
        List<Request> requests = new List<Request>();
        foreach (TextElement element in textElements)
        {
            string url = element.TextRun?.Style?.Link?.Url;
            if (string.IsNullOrEmpty(url) || element.EndIndex == null || !scanner.TryExtractSourceKey(url, out string sourceKey))
            {
                continue;
            }

            result.TotalLinksScanned++;
            result.GoogleDriveLinksFound++;
            if (!mappingProvider.TryGetMapping(sourceKey, out DocumentMappingEntry entry))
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

            string newUrl = scanner.BuildDestinationUrl(url, sourceKey, entry.DestinationId);
            if (string.Equals(newUrl, url, StringComparison.Ordinal))
            {
                result.RecordAlreadyReplaced(sourceKey);
                continue;
            }

            result.MappingsMatched++;
            result.RecordReplacement(entry.MimeType);

            // Slides reports no start index for a run at the start of the text.
            int start = element.StartIndex ?? 0;
            int end = element.EndIndex.Value;
            bool showsUrl = string.Equals((element.TextRun.Content ?? string.Empty).TrimEnd('\n'), url, StringComparison.Ordinal);
            if (showsUrl)
            {
                end = start + url.Length;
            }

            requests.Add(new Request
            {
                UpdateTextStyle = new UpdateTextStyleRequest
                {
                    ObjectId = objectId,
                    CellLocation = cellLocation,
                    TextRange = new Range { Type = "FIXED_RANGE", StartIndex = start, EndIndex = showsUrl ? start + newUrl.Length : end },
                    Style = CloneTextStyleWithLinkCore(element.TextRun.Style, newUrl),
                    Fields = showsUrl ? "*" : "link"
                }
            });
            if (showsUrl)
            {
                requests.Add(new Request
                {
                    InsertText = new InsertTextRequest { ObjectId = objectId, CellLocation = cellLocation, InsertionIndex = start, Text = newUrl }
                });
                requests.Add(new Request
                {
                    DeleteText = new DeleteTextRequest
                    {
                        ObjectId = objectId,
                        CellLocation = cellLocation,
                        TextRange = new Range { Type = "FIXED_RANGE", StartIndex = start, EndIndex = end }
                    }
                });
            }

            logger.Debug("Replacing text link on {ObjectId} at {Start}: {Old} -> {New}", objectId, start, url, newUrl);
        }

        return requests;
    }

    /// <summary>
    /// Compares the occurrences the plain-text replacements changed with the replacements counted;
    /// where Slides changed fewer, the count is lowered to what was changed.
    /// </summary>
    private static void ApplyReplacementResponses(string presentationId, int linksReplaced, List<Response> responses, LinkUpdateResult result)
    {
        int changed = responses.Sum(r => r?.ReplaceAllText?.OccurrencesChanged ?? 0);
        if (changed < linksReplaced)
        {
            logger.Warn("Presentation {PresentationId}: {Counted} plain text URL(s) counted, {Changed} replaced", presentationId, linksReplaced, changed);
            result.LinksReplaced -= linksReplaced - changed;
        }
    }
}
