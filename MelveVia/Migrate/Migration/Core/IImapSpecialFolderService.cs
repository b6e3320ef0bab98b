using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Tells which IMAP folder of a server plays which special role (inbox, sent, trash...).
    /// </summary>
    public interface IImapSpecialFolderService
    {
        Dictionary<ImapSpecialFolderType, string> GetMappings();
    }
}
