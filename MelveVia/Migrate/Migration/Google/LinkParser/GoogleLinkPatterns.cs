using System;
using System.Text.RegularExpressions;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.LinkParser
{
    /// <summary>
    /// Single source of truth for every Google Workspace URL shape: host lists, path shapes and trim rules
    /// used to find and rewrite Google file links.
    /// </summary>
    public static class GoogleLinkPatterns
    {
        // Standard file path: https://docs.google.com/{type}/d/{fileId}/...
        // Handles: document, spreadsheets, presentation, file, forms, drawings, videos
        // Covers all domains: docs.google.com, drive.google.com, script.google.com (Apps Script projects)
        // Also covers: script.google.com/a/{domain} (Workspace org Apps Script projects)
        // Also covers: /u/0/ user index insertions (e.g. docs.google.com/a/domain.com/u/0/document/d/{id})
        // Min 10 chars — real Google IDs are 25+ chars, structural verification Base64 strings are ~18
        private static readonly Regex FilePathPattern = new Regex(
            @"(?:docs\.google\.com|drive\.google\.com|script\.google\.com)(?:/a/[a-zA-Z0-9.\-]+)?/(?:document|spreadsheets|presentation|file|forms|drawings|videos)(?:/u/\d+)?/d/([a-zA-Z0-9_-]{10,})",
            RegexOptions.Compiled);

        // Standalone Apps Script project: script.google.com/[a/domain/][u/0/]d/{scriptId}/...
        private static readonly Regex ScriptPathPattern = new Regex(
            @"script\.google\.com(?:/a/[a-zA-Z0-9.\-]+)?(?:/u/\d+)?/d/([a-zA-Z0-9_-]{10,})",
            RegexOptions.Compiled);

        // Query parameter format: /open?id={fileId} or /uc?id={fileId}
        // Also handles drive.google.com/open?id={fileId}
        // Covers HTML-encoded &amp; in OpenXML files
        private static readonly Regex QueryIdPattern = new Regex(
            @"(?:docs\.google\.com|drive\.google\.com)/.*[?&](?:amp;)?id=([a-zA-Z0-9_-]{10,})",
            RegexOptions.Compiled);

        // Folder format: drive.google.com/[a/{domain}/]drive[/u/{n}]/folders/{folderId}
        private static readonly Regex FoldersPathPattern = new Regex(
            @"drive\.google\.com(?:/a/[a-zA-Z0-9.\-]+)?/drive(?:/u/\d+)?/folders/([a-zA-Z0-9_-]{10,})",
            RegexOptions.Compiled);

        // Published Google Doc / Sheet / Slide preview URLs — docs.google.com/{type}/d/e/{publishId}/preview.
        // These use the /d/e/ segment in place of a real fileId. Detect them up front and skip explicitly.
        private static readonly Regex PublishedPreviewPattern = new Regex(
            @"(?:docs\.google\.com|drive\.google\.com)(?:/a/[a-zA-Z0-9.\-]+)?/(?:document|spreadsheets|presentation)/d/e/",
            RegexOptions.Compiled);

        // Any URL on one of the Google Workspace content hosts.
        private static readonly Regex AnyGoogleHostPattern = new Regex(
            @"^https?://(docs|drive|script)\.google\.com/",
            RegexOptions.Compiled);

        // Candidate URL match for scanning HTML/plain text. Stops at whitespace and common terminators.
        internal static readonly Regex UrlInTextPattern = new Regex(
            @"https?://(?:docs|drive|script)\.google\.com/(?:&amp;|[^\s""'\)>\],;`|{}*。，「」])+",
            RegexOptions.Compiled);

        /// <summary>
        /// Extracts a Google Drive file ID from a URL, supporting folder, standard path, query parameter
        /// and Apps Script formats. Returns false on published /d/e/ preview URLs — those are not regular
        /// file IDs.
        /// </summary>
        public static bool TryExtractFileId(string url, out string fileId)
        {
            return TryExtractFileIdCore(url, out fileId);
        }

        private static bool TryExtractFileIdCore(string url, out string fileId)
        {
            fileId = null;

            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            // Reject published /d/e/ preview URLs first — the captured ID would not be a real docId.
            if (PublishedPreviewPattern.IsMatch(url))
            {
                return false;
            }

            // Try folders path first
            Match match = FoldersPathPattern.Match(url);
            if (match.Success)
            {
                fileId = match.Groups[1].Value;
                return true;
            }

            // Try standard file path ({type}/d/{id})
            match = FilePathPattern.Match(url);
            if (match.Success)
            {
                fileId = match.Groups[1].Value;
                return true;
            }

            // Try query parameter format (?id={fileId} or &id={fileId})
            match = QueryIdPattern.Match(url);
            if (match.Success)
            {
                fileId = match.Groups[1].Value;
                return true;
            }

            // Try standalone Apps Script project (script.google.com/d/{projectId})
            match = ScriptPathPattern.Match(url);
            if (match.Success)
            {
                fileId = match.Groups[1].Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether a URL is on one of the Google Workspace content hosts.
        /// </summary>
        public static bool IsGoogleDriveUrl(string url)
        {
            return !string.IsNullOrEmpty(url) && AnyGoogleHostPattern.IsMatch(url);
        }

        /// <summary>
        /// Replaces the file ID in a URL by matching the exact source file ID.
        /// Handles all three Google Drive URL formats via a single replacement:
        /// 1. Standard path: https://docs.google.com/file/d/{sourceFileId}
        /// 2. Query parameter: https://drive.google.com/open?id={sourceFileId}
        /// 3. Script path:  https://script.google.com/d/{sourceFileId}/exec
        /// </summary>
        public static string ReplaceFileIdInUrl(string url, string sourceFileId, string destFileId)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(sourceFileId) || string.IsNullOrEmpty(destFileId))
            {
                return url;
            }

            // File IDs appear at path-segment or query-value boundaries, never mid-ID.
            // Use a lookbehind for / or = and a lookahead for /, &, #, ? or the end to avoid false substitutions.
            var boundaryPattern = @"(?<=[/=])" + Regex.Escape(sourceFileId) + @"(?=[/&#?]|$)";
            // Every boundary occurrence is replaced, including a second copy of the same id in a
            // query string.
            return Regex.Replace(url, boundaryPattern, destFileId);
        }

        /// <summary>
        /// Strips trailing sentence punctuation (. ! : ; ,) that often follows a URL in prose but is not
        /// part of the URL itself.
        /// </summary>
        internal static string TrimTrailingPunctuation(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            // Only trailing punctuation is removed. A URL that really ends in one of these
            // characters loses it, but the caller then restores it as the suffix.
            return url.TrimEnd('.', '!', ':', ';', ',');
        }

        /// <summary>
        /// Replaces all recognised Google URLs in the given text with their destination equivalents,
        /// using the mapping provider.
        /// Returns null when no replacements were made, so callers can skip the update entirely.
        /// </summary>
        public static string ReplaceGoogleUrlsInText(string text, ILinkMappingProvider mappingProvider, out int replacementCount)
        {
            return ReplaceGoogleUrlsInTextCore(text, mappingProvider, out replacementCount);
        }

        private static string ReplaceGoogleUrlsInTextCore(string text, ILinkMappingProvider mappingProvider, out int replacementCount)
        {
            replacementCount = 0;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            int matchCount = 0;
            string result = UrlInTextPattern.Replace(text, match =>
            {
                string originalUrl = match.Value;
                string trimmed = TrimTrailingPunctuation(originalUrl);
                // The id is taken from the trimmed URL so that trailing punctuation is never part
                // of it.
                if (!TryExtractFileId(trimmed, out var fileId))
                {
                    // Keep the original — it's either a non-file URL (docs.google.com home, sheets list)
                    // or a published /d/e/ preview URL (which TryExtractFileId intentionally rejects).
                    return originalUrl;
                }

                if (!mappingProvider.TryGetMapping(fileId, out var mapping))
                {
                    return originalUrl;
                }

                matchCount++;
                string suffix = originalUrl.Length > trimmed.Length ? originalUrl.Substring(trimmed.Length) : string.Empty;
                return ReplaceFileIdInUrl(trimmed, fileId, mapping.DestinationId) + suffix;
            });

            replacementCount = matchCount;
            // Null, not the unchanged text, tells the caller that there is nothing to write.
            return 0 < replacementCount ? result : null;
        }
    }
}
