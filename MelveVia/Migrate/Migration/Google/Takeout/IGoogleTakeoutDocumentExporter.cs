/*
 * Exports Takeout content as internal documents under a top-level folder. A single document can
 * come either from a zip entry or from a bucket manifest item, and folders are processed in bulk
 * or one at a time. Because the exporter is IDisposable, it has to be disposed after use.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using ICSharpCode.SharpZipLib.Zip;

namespace MelveVia.Migrate.Migration.Google.Takeout;

public interface IGoogleTakeoutDocumentExporter : IDisposable
{
    bool ProcessDocument(IUserStatistics statistics, string id, ZipFile zipFile, ZipEntry entry,
        InternalDocument topLevelFolder);

    bool ProcessDocument(IUserStatistics statistics, string id, GoogleTakeoutUserBucketFilesManifestItem item,
        InternalDocument topLevelFolder);

    /// <summary>
    /// Takes the folder ids from earlier passes and the zip's timestamp, and returns a
    /// string-to-string dictionary.
    /// </summary>
    Dictionary<string, string> ProcessFolders(
        IUserStatistics statistics,
        IEnumerable<string> directories,
        IImportMonitor importMonitor,
        DateTime zipDateTime,
        InternalDocument topLevelFolder,
        Dictionary<string, string> previouslyProcessedFolderIds);

    /// <summary>
    /// Takes the folder's hash, both timestamps and a forceRemigration flag along with its parents.
    /// </summary>
    bool ProcessFolder(IUserStatistics statistics, string id, string directoryName, string parents, string thisHash,
        DateTime creationTimeUtc, DateTime lastWriteTime, bool forceRemigration, InternalDocument topLevelFolder);
}
