namespace MelveVia.Migrate.Migration.SharePoint
{
    /// <summary>
    /// Outcome tags of the OneDrive item exporter's document processing.
    /// </summary>
    public static class MessageTagConstants
    {
        /// <summary>
        /// The document record was stored.
        /// </summary>
        public const string COMPLETE = "Complete";
    }
}
