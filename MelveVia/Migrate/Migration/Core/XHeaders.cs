namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Header fields that the exporters add to a migrated message.
    /// </summary>
    public static class XHeaders
    {
        public const string XReceivedKey = "X-Received";
    }
}
