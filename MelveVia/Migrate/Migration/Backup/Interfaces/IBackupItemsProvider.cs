/*
 * Declares a generic async fetch of backup items of class type T from a named endpoint.
 */
using MelveVia.Migrate.Migration.Backup.Models;

namespace MelveVia.Migrate.Migration.Backup.Interfaces;

public interface IBackupItemsProvider
{
    Task<BackupItemsResponse<T>> GetAsync<T>(BackupItemsRequest request, string endpoint) where T : class;
}
