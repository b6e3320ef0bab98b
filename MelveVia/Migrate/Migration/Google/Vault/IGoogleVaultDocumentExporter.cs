/*
 * Declares a disposable exporter that processes zip entries from a Vault export and records
 * results in user statistics.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using ICSharpCode.SharpZipLib.Zip;

namespace MelveVia.Migrate.Migration.Google.Vault;

public interface IGoogleVaultDocumentExporter : IDisposable
{
    /// <summary>
    /// Returns a bool; the database access and the destination folder processor both default to
    /// null.
    /// </summary>
    bool ProcessDocument(ZipEntry entry, IUserStatistics statistics,
        IDbAccess dbAccess = null, IDestinationFolderProcessor destinationFolderProcessor = null);
}
