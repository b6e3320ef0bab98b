namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// How chat and channel messages are exported: as mail, as documents, or both.
    /// </summary>
    public enum ExportChatMessage
    {
        None,
        Email,
        Document,
        EmailDocument,
        Post,
        Teams,
        Original,
        Formatted,
        Export,
        ExportAndImport,
        Both = EmailDocument,
        Documents = Document
    }
}
