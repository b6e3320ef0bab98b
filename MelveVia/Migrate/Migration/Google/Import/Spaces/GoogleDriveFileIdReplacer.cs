using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using System.Text.RegularExpressions;

namespace MelveVia.Migrate.Migration.Google.Import.Spaces
{
    /// <summary>
    /// Replaces Google Drive file IDs in text with their destination links.
    /// </summary>
    public class GoogleDriveFileIdReplacer
    {
        /// <summary>
        /// Looks up migrated document records matching the given conditions.
        /// </summary>
        public delegate IList<InternalDocumentRecord> LookupMethod(string[] conditions);
        
        /// <summary>
        /// Matches Google Drive/Docs/Sheets/Slides URLs and extracts file IDs.
        /// Supports various Google Workspace URL formats including:
        /// - https://drive.google.com/file/d/{FILE_ID} (with optional page/path)
        /// - https://drive.google.com/open?id={FILE_ID}
        /// - https://docs.google.com/document/d/{DOC_ID}
        /// - https://sheets.google.com/spreadsheets/d/{SHEET_ID}
        /// - https://slides.google.com/presentation/d/{SLIDE_ID}
        /// </summary>
        private static readonly Regex GoogleDriveUrlRegex = new Regex(
            @"\bhttps?://(?:drive\.google\.com/(?:file/d/([a-zA-Z0-9_-]+)(?:/[^?\s]*)?(?:\?[^\s]*)?|open\?id=([a-zA-Z0-9_-]+)(?:&[^\s]*)?)|(?:docs|sheets|slides)\.google\.com/(?:document|spreadsheets|presentation)/d/([a-zA-Z0-9_-]+)(?:/[^?\s]*)?(?:\?[^\s]*)?)\b",
            RegexOptions.Compiled
        );

        /// <summary>
        /// Extracts and replaces Google Drive file IDs in text with their destination links.
        /// </summary>
        /// <param name="text">The text content to process.</param>
        /// <param name="lookupMethod">Method to lookup file ID from source ID.</param>
        /// <returns>The text with Google Drive file IDs replaced by destination links.</returns>
        public static string ExtractAndReplaceLinksText(
            string text,
            LookupMethod lookupMethod)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            if (lookupMethod == null)
                return text;

            // Each matched link is replaced with its migrated location; links with no record or an
            // empty destination are kept as written.
            return GoogleDriveUrlRegex.Replace(text, match =>
            {
                string sourceFileId = null;

                // Only one of the three groups captures per match, depending on which URL form
                // matched.
                if (match.Groups[1].Success)
                {
                    sourceFileId = match.Groups[1].Value;
                }
                else if (match.Groups[2].Success)
                {
                    sourceFileId = match.Groups[2].Value;
                }
                else if (match.Groups[3].Success)
                {
                    sourceFileId = match.Groups[3].Value;
                }

                if (string.IsNullOrEmpty(sourceFileId))
                    return match.Value;

                // When the lookup returns several records, the first one is used; a null result is
                // treated as not found.
                var foundRecord = lookupMethod(
                    InternalDocumentRecord.TryFindExistingMigratedDocumentConditions(sourceFileId))
                    ?.FirstOrDefault();

                if (foundRecord == null || string.IsNullOrEmpty(foundRecord.DestinationLocation))
                {
                    return match.Value;
                }

                return foundRecord.DestinationLocation;
            });
        }

        /// <summary>
        /// Extracts file IDs from Google Drive URLs in text.
        /// </summary>
        public static string? ExtractFileId(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            // Only the first link in the text is considered.
            var match = GoogleDriveUrlRegex.Match(text);
            if (!match.Success)
                return null;

            if (match.Groups[1].Success)
                return match.Groups[1].Value;
            if (match.Groups[2].Success)
                return match.Groups[2].Value;
            if (match.Groups[3].Success)
                return match.Groups[3].Value;

            return null;
        }

        /// <summary>
        /// Extracts all Google Drive file IDs from text.
        /// </summary>
        public static string[] ExtractAllFileIds(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Array.Empty<string>();

            var matches = GoogleDriveUrlRegex.Matches(text);
            // The array has one slot per match, so the same file ID can appear more than once.
            var fileIds = new string[matches.Count];
            for (int i = 0; i < matches.Count; i++)
            {
                if (matches[i].Groups[1].Success)
                {
                    fileIds[i] = matches[i].Groups[1].Value;
                }
                else if (matches[i].Groups[2].Success)
                {
                    fileIds[i] = matches[i].Groups[2].Value;
                }
                else if (matches[i].Groups[3].Success)
                {
                    fileIds[i] = matches[i].Groups[3].Value;
                }
            }
            return fileIds;
        }
    }
}
