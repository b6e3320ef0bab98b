using MelveVia.Grpc.Common.Interfaces;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using System.IO.Compression;

namespace ObbeNo.DataAccess.Repositories;

/// <summary>
/// Archived results kept on disk: the files of the run's archive folder, handed out as one zip
/// archive dated by the folder's last change.
/// </summary>
public class MigrationResultHddRepository : IMigrationResultRepository
{
    private readonly IStorageLocationManager _storageLocationManager;

    public MigrationResultHddRepository(IStorageLocationManager storageLocationManager)
    {
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
    }

    public MigrationResultEntry? Get(int archiveId)
    {
        var folder = _storageLocationManager.GetArchivesFolder(archiveId);
        if (!Directory.Exists(folder) || !Directory.EnumerateFileSystemEntries(folder).Any())
        {
            return null;
        }

        var results = new MemoryStream();
        ZipFile.CreateFromDirectory(folder, results, CompressionLevel.Optimal, includeBaseDirectory: false);
        results.Position = 0;
        return new MigrationResultEntry { ArchiveId = archiveId, Date = Directory.GetLastWriteTimeUtc(folder), Results = results };
    }
}
