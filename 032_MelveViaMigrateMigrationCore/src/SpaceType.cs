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
        DIRECT_MESSAGE
    }
}
