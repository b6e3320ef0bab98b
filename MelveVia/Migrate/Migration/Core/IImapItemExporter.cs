using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Exports one IMAP message: checks whether it was processed before, converts and saves it.
    /// </summary>
    public interface IImapItemExporter : IDisposable
    {
        long OriginalSize { get; }

        bool ItemHasBeenProcessed(string userId);

        bool ProcessMailMessage(IInternalMailMessage mail, ImapSpecialFolderType specialFolder, string folderName,
            string messageId, IUserStatistics statistics, int retryCount);

        bool Save(bool allowModification = true, IDbAccess dbAccess = null);
    }
}
