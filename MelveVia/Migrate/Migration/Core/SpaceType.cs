namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The names are in capitals so they match the API's own strings.
    /// </summary>
    public enum SpaceType
    {
        SPACE_TYPE_UNSPECIFIED,
        SPACE,
        GROUP_CHAT,
        DIRECT_MESSAGE,

        // Values that callers name and that had no member of their own.
        EmailAddress = 4,
        SpaceName = 5,

        // Other spellings that callers use for the values above.
        DM = DIRECT_MESSAGE,
        Space = SPACE,
        SPACE_CHAT_GROUP = GROUP_CHAT,
    }
}
