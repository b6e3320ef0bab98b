/*
 * Fetches a Drive v2 file by id; shared drive support is off unless requested.
 */
using File = Google.Apis.Drive.v2.Data.File;

namespace MelveVia.Migrate.Migration.Google.DriveApi;

public interface IGoogleDriveServiceWrapper
{
    File GetFile(string id, bool supportsAllDrives = false);
}
