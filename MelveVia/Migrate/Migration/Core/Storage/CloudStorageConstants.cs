namespace MelveVia.Migrate.Migration.Core.Storage
{
    /// <summary>
    /// Names and content types of the objects that the cloud-storage importers write: the result
    /// texts, the database columns and the metadata keys they use.
    /// </summary>
    public static class CloudStorageConstants
    {
        public const string DefaultContentType = "application/octet-stream";
        public const string DefaultJsonMetadataContentType = "application/json";

        /// <summary>
        /// The ending of the message id of an archived mail that was migrated, and the ending
        /// that earlier archives used instead (which the mail exporter swaps for the current one).
        /// </summary>
        public const string MIGRATED_ITEM_SUFFIX = "-migrated";
        public const string LEGACY_MIGRATED_ITEM_DELETE_SUFFIX = "-migrated-delete";
    }

    public static class ResultConstants
    {
        public const string Success = "Success";
        public const string AlreadyExists = "AlreadyExists";
    }

    public static class DBConstants
    {
        public const string USER_ID = "UserId";
        public const string APPOINTMENT_CALENDARNAME = "CalendarName";
    }

    public static class StorageObjectMetaSubKey
    {
        public const string CalendarName = "CalendarName";
    }
}
