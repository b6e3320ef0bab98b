/*
 * Tells whether a folder name is one of Gmail's system label IDs, by upper-casing it and checking
 * a fixed set.
 */
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;

namespace MelveVia.Migrate.Migration.Google.EnvironmentScan.MailScan
{
    public class GmailReservedFolderService : IReservedFolderService
    {
        private readonly HashSet<string> _reservedFolderNames = new(new[]
        {
            "INBOX", "SPAM", "TRASH", "UNREAD", "STARRED", "IMPORTANT", "SENT", "DRAFT", "CATEGORY_PERSONAL",
            "CATEGORY_SOCIAL", "CATEGORY_PROMOTIONS", "CATEGORY_UPDATES", "CATEGORY_FORUMS"
        });

        /// <summary>
        /// Upper-casing lets "inbox" match; a null name throws NullReferenceException.
        /// </summary>
        public bool IsReservedFolderName(string folderName) =>
            _reservedFolderNames.Contains(folderName.ToUpperInvariant());


        /// <summary>
        /// Returns a new list on each call, in HashSet enumeration order.
        /// </summary>
        public IList<string> GetReservedFolders() => _reservedFolderNames.ToList();
    }
}
