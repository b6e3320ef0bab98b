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
