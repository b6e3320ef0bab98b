namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    /// <summary>
    /// How a folder is exported: batched with others, alone with all descendants, or split into its
    /// direct items and its subfolders.
    /// </summary>
    public enum ExportItemsJobType
    {
        Multiple,
        AllDescendants,
        DirectDescendantsOnly,
    }
}
