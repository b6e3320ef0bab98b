using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MelveVia.Migrate.Migration.Core.ConfigSection;

namespace MelveVia.Migrate.Migration.Core
{
    // The document rules that the exporters ask through CheckDocumentRules.
    public partial class DocumentFilter
    {
        /// <summary>
        /// True when the document is to be migrated. Folders always are (the rules are about files).
        /// A file must pass, in order:
        /// - the date range DocumentsFromDate..DocumentsToDate (inclusive; an unset bound,
        ///   DateTime.MinValue, does not limit), on the date DocumentFilterDate names;
        /// - DocumentsFolderExtensions (when not empty the file's extension or MIME type must be
        ///   listed) and DocumentsFolderExtensionsExclude (it must not be);
        /// - FileFilterOptions, the same test with its own include or exclude choice;
        /// - DocumentNameIncludePatterns (when not empty the title must match one) and
        ///   DocumentNameExcludePatterns (it must match none); patterns use * and ?, ignoring case.
        /// Extensions are compared without their dot and ignoring case; an entry with a "/" is a
        /// MIME type.
        /// </summary>
        public static bool CheckDocumentRules(Configuration configuration, DocumentFilterModel document)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (document.IsFolder)
            {
                return true;
            }

            DateTime date = configuration.DocumentFilterDate == DocumentFilterDateType.Created ? document.Created : document.LastModified;
            if (!MailFilter.IsInRange(configuration.DocumentsFromDate, configuration.DocumentsToDate, date))
            {
                return Skip(document, "outside the document date range");
            }

            List<string> include = configuration.DocumentsFolderExtensions;
            if (include != null && include.Count > 0 && !MatchesTypeList(include, document))
            {
                return Skip(document, "not among the included extensions or types");
            }

            List<string> exclude = configuration.DocumentsFolderExtensionsExclude;
            if (exclude != null && exclude.Count > 0 && MatchesTypeList(exclude, document))
            {
                return Skip(document, "among the excluded extensions or types");
            }

            var fileFilter = configuration.FileFilterOptions;
            if (fileFilter != null)
            {
                var entries = (fileFilter.FileFilterExtensions ?? new List<string>())
                    .Concat(fileFilter.FileFilterMimeTypes ?? new List<string>())
                    .ToList();
                if (entries.Count > 0)
                {
                    bool matches = MatchesTypeList(entries, document);
                    if (fileFilter.FileFilterOption == FileFilterOption.Include ? !matches : matches)
                    {
                        return Skip(document, "filtered by the file filter options");
                    }
                }
            }

            List<string> namesIn = configuration.DocumentNameIncludePatterns;
            if (namesIn != null && namesIn.Count > 0 && !namesIn.Any(p => NameMatches(p, document.Title)))
            {
                return Skip(document, "its name matches no include pattern");
            }

            List<string> namesOut = configuration.DocumentNameExcludePatterns;
            if (namesOut != null && namesOut.Count > 0 && namesOut.Any(p => NameMatches(p, document.Title)))
            {
                return Skip(document, "its name matches an exclude pattern");
            }

            return true;
        }

        /// <summary>
        /// True when an entry names the document's extension ("pdf", ".PDF") or MIME type.
        /// </summary>
        public static bool MatchesTypeList(IEnumerable<string> entries, DocumentFilterModel document)
        {
            string extension = NormaliseExtension(document.Extension);
            string mimeType = document.MimeType?.Trim() ?? string.Empty;

            foreach (string raw in entries)
            {
                string entry = raw?.Trim();
                if (string.IsNullOrEmpty(entry))
                {
                    continue;
                }

                if (entry.Contains('/'))
                {
                    if (mimeType.Length > 0 && string.Equals(entry, mimeType, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                else if (extension.Length > 0 && string.Equals(NormaliseExtension(entry), extension, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches a name against a pattern where * is any run of characters and ? one character,
        /// ignoring case; the whole name must match. An empty pattern matches nothing.
        /// </summary>
        public static bool NameMatches(string pattern, string name)
        {
            if (string.IsNullOrWhiteSpace(pattern) || name == null)
            {
                return false;
            }

            string regex = "^" + Regex.Escape(pattern.Trim()).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(name, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private static string NormaliseExtension(string extension)
        {
            return (extension ?? string.Empty).Trim().TrimStart('.');
        }

        private static bool Skip(DocumentFilterModel document, string reason)
        {
            _logger.Debug("Document {0} ({1}) skipped: {2}", document.Title, document.MessageId, reason);
            return false;
        }
    }
}
