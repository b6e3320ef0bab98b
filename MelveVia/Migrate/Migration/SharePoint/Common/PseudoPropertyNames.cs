namespace MelveVia.Migrate.Migration.SharePoint.Common;

/// <summary>
/// The list item fields the CSOM import stamps on a migrated file or folder. The migration's own
/// fields have the names the Migration API package gives them (MigrationApiManifestBuilder), so an
/// item reads the same whichever way it was imported.
/// </summary>
public static class PseudoPropertyNames
{
    public const string CreatedDateTimeProperty = "Created";

    public const string ModifiedDateTimeProperty = "Modified";

    public const string TitleProperty = "Title";

    public const string DescriptionProperty = "Description";

    /// <summary>
    /// The field by which SharePoint tells a OneNote notebook folder from a plain one.
    /// </summary>
    public const string ContentTypeProperty = "HTML_x0020_File_x0020_Type";

    public const string OriginalLocationProperty = "OriginalLocation";

    public const string HashProperty = "SourceFileHash";

    public const string CodeBaseVersionProperty = "MigrationApiVersion";

    public const string JobGuidProperty = "MigrationJobGuid";

    public const string BatchIdProperty = "MigrationBatchId";

    /// <summary>
    /// The number of files below a folder, which SharePoint keeps on the folder's item.
    /// </summary>
    public const string FileCountSmProperty = "SMTotalFileCount";
}
