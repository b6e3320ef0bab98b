using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Google.Takeout;

/// <summary>
/// One object of the user's Takeout bucket prefix: where it is, where it is downloaded to, what it
/// holds and whether it has been processed.
/// </summary>
public class GoogleTakeoutUserBucketFilesManifestItem
{
    public string FileName { get; set; }

    public string LocalFileName { get; set; }

    public string SourceURL { get; set; }

    public string ContentHash { get; set; }

    public long? Size { get; set; }

    public bool IsZipFile { get; set; }

    public bool IsFirstZipFile { get; set; }

    public bool IsProcessed { get; set; }

    public List<GoogleTakeoutMigrationType> TypeContents { get; set; } = new List<GoogleTakeoutMigrationType>();

    public bool ContainsGoogleTakeoutMigrationType(GoogleTakeoutMigrationType type) => TypeContents?.Contains(type) == true;
}
