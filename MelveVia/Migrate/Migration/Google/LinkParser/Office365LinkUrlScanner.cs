/*
 * Recognises SharePoint and OneDrive addresses in text, derives the key under which each migrated
 * file is mapped, and builds the Google Drive address of its destination. TryExtractSourceKey is
 * the core: ReplaceUrlsInText and EnumerateMatches find candidate URLs with one pattern and ask it
 * for each key. It reaches the sharing-link resolver only for shortened sharing links.
 * ReplaceUrlsInText splices mapped URLs into the text through the mapping provider given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Google.LinkParser
{
    /// <summary>
    /// <see cref="ILinkUrlScanner"/> for Office 365 (SharePoint and OneDrive) URLs, whose migrated
    /// files are known by the GUID of the list item (a "sourcedoc" query value) or by their
    /// address (see SqliteBackedOffice365MappingProvider). A shortened sharing link ("/:w:/…")
    /// names neither, so it is resolved through the sharing-link resolver where one is given.
    /// </summary>
    public sealed class Office365LinkUrlScanner : ILinkUrlScanner
    {
        /// <summary>
        /// Matches an http or https URL on any sharepoint.com host, up to the first whitespace,
        /// quote or angle bracket.
        /// </summary>
        private static readonly Regex UrlInTextPattern = new Regex(
            @"https?://[A-Za-z0-9.-]+\.sharepoint\.com/[^\s""'<>]*", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex SharingLinkPath = new Regex(@"^/:[a-z]:/", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private readonly ILinkMappingProvider _provider;
        /// <summary>
        /// Invoked on each sharing-link lookup; it may be null, and then such links get no key.
        /// </summary>
        private readonly Func<ISharingLinkResolver> _sharingLinkResolverAccessor;

        public Office365LinkUrlScanner(ILinkMappingProvider provider, Func<ISharingLinkResolver> sharingLinkResolverAccessor)
        {
            ThrowIf.Argument.IsNull(provider, nameof(provider));
            _provider = provider;
            _sharingLinkResolverAccessor = sharingLinkResolverAccessor;
        }

        public string ReplaceUrlsInText(string text, out int replacementCount)
        {
            replacementCount = 0;
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var builder = new StringBuilder();
            var last = 0;
            foreach (var match in EnumerateMatchesAt(text))
            {
                // Unrecognised or unmapped matches are not touched: last does not move, so their
                // text is copied along with the next gap.
                if (match.Match.SourceKey == null || !_provider.TryGetMapping(match.Match.SourceKey, out var mapping))
                {
                    continue;
                }

                // Appends the text since the previous match, the destination URL, then whatever
                // the trimming removed from the raw match, such as trailing punctuation.
                builder.Append(text, last, match.Index - last)
                    .Append(BuildDestinationUrl(match.Match.TrimmedUrl, match.Match.SourceKey, mapping.DestinationId))
                    .Append(match.Match.RawMatch, match.Match.TrimmedUrl.Length, match.Match.RawMatch.Length - match.Match.TrimmedUrl.Length);
                last = match.Index + match.Match.RawMatch.Length;
                replacementCount++;
            }

            // The text after the last replaced match is appended unchanged.
            return builder.Append(text, last, text.Length - last).ToString();
        }

        /// <summary>
        /// Only tests for a SharePoint-looking URL; no key or mapping is checked.
        /// </summary>
        public bool ContainsSourceUrl(string text) => !string.IsNullOrEmpty(text) && UrlInTextPattern.IsMatch(text);

        public IEnumerable<UrlMatch> EnumerateMatches(string text)
        {
            foreach (var match in EnumerateMatchesAt(text))
            {
                yield return match.Match;
            }
        }

        private IEnumerable<(UrlMatch Match, int Index)> EnumerateMatchesAt(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                yield break;
            }

            foreach (Match m in UrlInTextPattern.Matches(text))
            {
                var trimmed = GoogleLinkPatterns.TrimTrailingPunctuation(m.Value);
                // The result is ignored: an unrecognised URL is still yielded, with a null source
                // key.
                TryExtractSourceKey(trimmed, out var sourceKey);
                yield return (new UrlMatch(m.Value, trimmed, sourceKey), m.Index);
            }
        }

        /// <summary>
        /// The key of a file: the lower-case GUID of its "sourcedoc" value, else (for a sharing
        /// link) what the resolver finds, else its decoded address without the query.
        /// </summary>
        public bool TryExtractSourceKey(string url, out string sourceKey)
        {
            sourceKey = null;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri)
                || !uri.Host.EndsWith(".sharepoint.com", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Braces are trimmed so braced GUID values parse; the empty GUID is refused, and
            // format D gives the lower-case hyphenated form.
            var sourceDoc = HttpUtility.ParseQueryString(uri.Query)["sourcedoc"];
            if (Guid.TryParse(sourceDoc?.Trim('{', '}'), out var guid) && guid != Guid.Empty)
            {
                sourceKey = guid.ToString("D");
                return true;
            }

            // A sharing link names no file in its path, so without a resolver or a resolution it
            // gets no key rather than an address key.
            if (SharingLinkPath.IsMatch(uri.AbsolutePath))
            {
                var resolver = _sharingLinkResolverAccessor?.Invoke();
                if (resolver == null || !resolver.TryResolve(url, out var resolution))
                {
                    return false;
                }

                if (Guid.TryParse(resolution.ListItemUniqueId, out guid) && guid != Guid.Empty)
                {
                    sourceKey = guid.ToString("D");
                    return true;
                }

                // Without a usable list item id, the resolved web address replaces the URL and
                // falls through to the address key.
                if (string.IsNullOrEmpty(resolution.WebUrl) || !Uri.TryCreate(resolution.WebUrl, UriKind.Absolute, out uri))
                {
                    return false;
                }
            }

            sourceKey = Uri.UnescapeDataString(uri.GetLeftPart(UriPartial.Path));
            return true;
        }

        /// <summary>The destination is a Google Drive file, opened by its id.</summary>
        public string BuildDestinationUrl(string sourceUrl, string sourceKey, string destinationId)
        {
            // An empty input returns the source URL itself, which callers treat as nothing to
            // change.
            if (string.IsNullOrEmpty(sourceUrl) || string.IsNullOrEmpty(sourceKey) || string.IsNullOrEmpty(destinationId))
            {
                return sourceUrl;
            }

            // Only the destination id shapes the result; the source URL and key are not used here.
            return $"https://drive.google.com/open?id={destinationId}";
        }
    }
}
