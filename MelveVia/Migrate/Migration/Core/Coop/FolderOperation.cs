using MessagePack;

namespace MelveVia.Migrate.Migration.Core.Coop;

/// <summary>
/// Request for one folder operation, keyed by slash-separated path.
/// </summary>
public class FolderOperation
{
    private string _folderPath;
    private string _sourceFolderId;

    /// <summary>
    /// Folder path (e.g., "Inbox/Subfolder" or "Work/Project/Archive")
    /// </summary>
    public string FolderPath{get=>_folderPath;set=>_folderPath=value;}

    /// <summary>
    /// Source folder ID (optional, for tracking/resume)
    /// </summary>
    public string SourceFolderId{get=>_sourceFolderId;set=>_sourceFolderId=value;}

    /// <summary>
    /// Factory method for cleaner syntax
    /// </summary>
    public static FolderOperation Create(string folderPath, string? sourceFolderId = null)
    {
        return new FolderOperation
        {
            FolderPath = folderPath,
            SourceFolderId = sourceFolderId
        };
    }
}
