namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The names are in capitals so they match the API's own strings.
    /// </summary>
    public enum SpaceAttachmentTypeEnum
    {
        SOURCE_UNSPECIFIED,
        DRIVE_FILE,
        UPLOADED_CONTENT,

        // Other spellings that callers use for the values above.
        CONTENT = UPLOADED_CONTENT,
        Drive = DRIVE_FILE,
    }
}
