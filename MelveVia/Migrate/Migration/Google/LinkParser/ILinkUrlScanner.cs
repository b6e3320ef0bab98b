/*
 * Finds source document URLs in text, extracts their keys and builds destination URLs; replacement
 * returns nullable text along with a replacement count.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

public interface ILinkUrlScanner
{
    string? ReplaceUrlsInText(string text, out int replacementCount);

    bool ContainsSourceUrl(string text);

    IEnumerable<UrlMatch> EnumerateMatches(string text);

    bool TryExtractSourceKey(string url, out string sourceKey);

    string? BuildDestinationUrl(string sourceUrl, string sourceKey, string destinationId);
}
