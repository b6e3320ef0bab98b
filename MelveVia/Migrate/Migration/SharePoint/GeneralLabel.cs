namespace MelveVia.Migrate.Migration.SharePoint
{
    /// <summary>
    /// Labels of the OneDrive exporter: the names of the OneDrive home and Personal Vault
    /// folders (handed to the item-key query of the cache) and the words used in its log lines for
    /// a folder and a file. The values are the plain names the members stand for.
    /// </summary>
    public static class GeneralLabel
    {
        public const string HomeTitle = "Home";

        public const string OneDrive_PersonalVaultTitle = "Personal Vault";

        public const string FolderTitle = "Folder";

        public const string FileTitle = "File";
    }
}
