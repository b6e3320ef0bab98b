namespace MelveVia.Migrate.Migration.Report
{
    /// <summary>
    /// The Google target types of the link-remediation counts: the keys under which the totals
    /// count replaced links per type, shown as the types' labels.
    /// </summary>
    public static class StorageNames
    {
        public const string StorageNameGoogleDocs = "document";
        public const string StorageNameGoogleSheets = "spreadsheet";
        public const string StorageNameGoogleSlides = "presentation";
        public const string StorageNameGoogleFolder = "folder";
        public const string StorageNameGoogleUnknown = "other";
    }
}
