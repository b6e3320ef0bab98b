/*
 * Decides whether an IMAP folder may be migrated: it checks wildcard exclusion patterns first,
 * then defers to FolderNameUtils using the folder's mapped location.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelveVia.Migrate.Migration.Core
{
    public static class ImapFolderHelper
    {

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public static bool AllowFolderMigration(Configuration configuration, string folderName, Dictionary<ImapSpecialFolderType, string> folderMappings)
        {
            var originalFolderName = folderName;
            // The lookup may rewrite folderName, so the original is kept for the exclusion check
            // and the log.
            var folderType = FolderNameUtils.GetFolderLocationFromImapName(folderMappings, ref folderName);
            if (IsExcludedFolder(configuration.ExcludedFolders, originalFolderName))
            {
                // The "d" format logs the numeric value of the folder type.
                _logger.Debug("Skipping folder {0}, folder location {1} excluded", string.IsNullOrEmpty(originalFolderName) ? "-blank-" : originalFolderName, folderType.ToString("d"));
                return false;
            }
            return FolderNameUtils.AllowFolderMigration(configuration, folderName, folderType);
        }

        private static bool IsExcludedFolder(List<string> excludedFolders, string folderName)
        {
            foreach (var pattern in excludedFolders.Where(f => f.EndsWith("/*")))
            {
                var excludePatternRegex = new WildcardRegex(pattern, RegexOptions.None);
                if (excludePatternRegex.IsMatch(folderName))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
