/*
 * Supplies Drive v2 file metadata as an enumerable for an export item source.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Google.Export.ExportItemSource
{
    public interface IGoogleDriveFailedFilesSource
    {
        IEnumerable<global::Google.Apis.Drive.v2.Data.File> EnumerateFiles();
    }
}
