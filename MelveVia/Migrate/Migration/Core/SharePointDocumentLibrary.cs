namespace MelveVia.Migrate.Migration.Core;

/// <summary>
///     Class SharePointDocumentLibrary.
/// </summary>
public class SharePointDocumentLibrary
{
    /// <summary>
    ///     Gets or sets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public string? Id { get; set; }

    /// <summary>
    ///     Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    public string? Name { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether this instance is default.
    /// </summary>
    /// <value><c>true</c> if this instance is default; otherwise, <c>false</c>.</value>
    public bool IsDefault { get; set; }

    /// <summary>
    /// Marks a library backing a Microsoft 365 group rather than a plain site library.
    /// </summary>
    public bool IsOffice365Group { get; set; }

    public string? RootFolderUniqueId { get; set; }

    public DateTime Created { get; set; }

    public string? SiteId { get; set; }

    public string? DriveId { get; set; }

    /// <summary>
    /// Holds the drive id and file id together in one string.
    /// </summary>
    public string? DriveIdFileId { get; set; }
}
