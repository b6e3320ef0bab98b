namespace MelveVia.Migrate.Migration.DummyPlatform
{
    /// <summary>
    /// Header names of the generated messages.
    /// </summary>
    public static class ATTAG
    {
        /// <summary>
        /// Carries the generated item id, which the exporter reads back as the message's id.
        /// </summary>
        public const string X_OUTLOOK_ITEM_ID = "X-Outlook-Item-Id";
    }
}
