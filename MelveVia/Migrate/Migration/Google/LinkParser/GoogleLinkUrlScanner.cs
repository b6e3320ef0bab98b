/*
 * Finds and rewrites Google URLs in text by delegating all pattern matching and ID work to the
 * static GoogleLinkPatterns helpers. The only state is the mapping provider, which is required at
 * construction and used when replacing URLs in text. The other methods detect, enumerate, extract
 * IDs from, or rebuild URLs without touching the provider.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Google.LinkParser
{
    /// <summary>
    /// <see cref="ILinkUrlScanner"/> implementation for Google URLs. Uses <see cref="GoogleLinkPatterns"/> for the actual
    /// regex work so a single source of truth defines what counts as a Google URL.
    /// </summary>
    public sealed class GoogleLinkUrlScanner : ILinkUrlScanner
    {
        private readonly ILinkMappingProvider _provider;

        public GoogleLinkUrlScanner(ILinkMappingProvider provider)
        {
            ThrowIf.Argument.IsNull(provider, nameof(provider));
            _provider = provider;
        }

        public string ReplaceUrlsInText(string? text, out int replacementCount)
            => GoogleLinkPatterns.ReplaceGoogleUrlsInText(text, _provider, out replacementCount);

        public bool ContainsSourceUrl(string? text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            // A whole-text Drive URL check runs first, with a search for any URL embedded in
            // surrounding text as the fallback.
            return GoogleLinkPatterns.IsGoogleDriveUrl(text)
                || GoogleLinkPatterns.UrlInTextPattern.IsMatch(text);
        }

        public IEnumerable<UrlMatch> EnumerateMatches(string? text)
        {
            if (string.IsNullOrEmpty(text)) yield break;
            foreach (System.Text.RegularExpressions.Match m in
                     GoogleLinkPatterns.UrlInTextPattern.Matches(text))
            {
                string url = m.Value;
                // Trailing punctuation is trimmed before ID extraction, while the raw match is
                // still reported alongside.
                string normalized = GoogleLinkPatterns.TrimTrailingPunctuation(url);
                string? sourceKey;
                // The extraction result is ignored, so a match without a recognisable ID is still
                // yielded with a null key.
                GoogleLinkPatterns.TryExtractFileId(normalized, out sourceKey);
                yield return new UrlMatch(url, normalized, sourceKey);
            }
        }

        public bool TryExtractSourceKey(string? url, out string? sourceKey)
        {
            sourceKey = null;
            if (string.IsNullOrEmpty(url)) return false;
            return GoogleLinkPatterns.TryExtractFileId(url, out sourceKey);
        }

        public string? BuildDestinationUrl(string? sourceUrl, string? sourceKey, string? destinationId)
        {
            // If any input is null or empty, the source URL comes back unchanged.
            if (string.IsNullOrEmpty(sourceUrl) || string.IsNullOrEmpty(sourceKey) || string.IsNullOrEmpty(destinationId))
                return sourceUrl;
            return GoogleLinkPatterns.ReplaceFileIdInUrl(sourceUrl, sourceKey, destinationId);
        }
    }
}
