/*
 * Declares mail folder access for a user: loading all folders and the well-known folders, then
 * serving lookups and delta updates from the folders the service keeps.
 */
using MelveVia.Migrate.Migration.Microsoft.Models.Email;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces
{
    public interface IMailFolderService
    {
        Task<IEnumerable<MsGraphMailFolder>> GetAllMailFoldersAsync(
            string userId,
            string[] select,
            int? top = default);
        Task InitializeWellKnownFoldersAsync(string userId, string[]? select = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes no user id, so it reads folders already loaded rather than querying per user.
        /// </summary>
        MsGraphMailFolder GetFolderById(string folderId);
        MsGraphMailFolder AddOrUpdateFolderFromDelta(MailFolder deltaFolder);
        IEnumerable<MsGraphMailFolder> GetCachedFolders();
    }
}
