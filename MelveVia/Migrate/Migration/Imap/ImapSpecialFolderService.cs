using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Imap
{
    /// <summary>
    /// Gives the special folders of an IMAP account from the configuration: the inbox is always
    /// "INBOX"; Drafts, Junk, Sent and Trash are the configured special folder names in that order
    /// (the order the portal stores them in), each falling back to its own name when not set.
    /// </summary>
    public class ImapSpecialFolderService : IImapSpecialFolderService
    {
        private const string InboxName = "INBOX";

        private static readonly (ImapSpecialFolderType Type, string DefaultName)[] ConfiguredFolders =
        {
            (ImapSpecialFolderType.Drafts, "Drafts"),
            (ImapSpecialFolderType.Junk, "Junk"),
            (ImapSpecialFolderType.SentItems, "Sent"),
            (ImapSpecialFolderType.Deleted, "Trash"),
        };

        private readonly Configuration _configuration;

        public ImapSpecialFolderService(Configuration configuration)
        {
            _configuration = configuration;
        }

        public Dictionary<ImapSpecialFolderType, string> GetMappings()
        {
            var mappings = new Dictionary<ImapSpecialFolderType, string> { { ImapSpecialFolderType.Inbox, InboxName } };
            var names = _configuration.ImapSpecialFolderNames;
            for (int i = 0; i < ConfiguredFolders.Length; i++)
            {
                var name = names != null && names.Count > i ? names[i] : null;
                mappings[ConfiguredFolders[i].Type] = string.IsNullOrWhiteSpace(name) ? ConfiguredFolders[i].DefaultName : name.Trim();
            }

            return mappings;
        }
    }
}
