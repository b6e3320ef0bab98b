namespace MelveVia.Migrate.Migration.Notes
{
    /// <summary>
    /// Names of the caches the Notes user service keeps.
    /// </summary>
    public static class ConfigKeys
    {
        public const string UsersCacheKey = "NotesUsers";
        public const string ServerConnectionKey = "NotesServerConnections";
    }
}
