namespace MelveVia.Migrate.Migration.Dropbox.Export;

/// <summary>
/// Class DropboxExportEntries.
/// </summary>
public class DropboxExportEntries
{
    /// <summary>
    /// Gets or sets a value indicating whether [this instance has alternative root].
    /// </summary>
    /// <value><c>true</c> if [this instance has alternative root]; otherwise, <c>false</c>.</value>
    public bool HasAlternateRoot { get; set; }
    /// <summary>
    /// Initializes a new instance of the <see cref="DropboxExportEntries"/> class.
    /// </summary>
    /// <param name="folderPath">The folder path.</param>
    /// <param name="folderDepth">The folder depth.</param>
    /// <param name="continueExport">if set to <c>true</c> [continue export].</param>
    /// <param name="hasAlternateRoot">if set to <c>true</c> [has alternate root].</param>
    public DropboxExportEntries(string folderPath, int folderDepth, bool continueExport, bool hasAlternateRoot)
    {
        // Stores the four values as given, with no validation, so a null path or a negative depth
        // is kept unchanged.
        FolderPath = folderPath;
        FolderDepth = folderDepth;
        ContinueExport = continueExport;
        // HasAlternateRoot is set last and, like the other three properties, stays settable after
        // construction.
        HasAlternateRoot = hasAlternateRoot;
    }
    /// <summary>
    /// Gets or sets a value indicating whether [continue export].
    /// </summary>
    /// <value><c>true</c> if [continue export]; otherwise, <c>false</c>.</value>
    public bool ContinueExport { get; set; }

    /// <summary>
    /// Gets or sets the folder depth.
    /// </summary>
    /// <value>The folder depth.</value>
    public int FolderDepth { get; set; }

    /// <summary>
    /// Gets or sets the folder path.
    /// </summary>
    /// <value>The folder path.</value>
    public string FolderPath { get; set; }
}
