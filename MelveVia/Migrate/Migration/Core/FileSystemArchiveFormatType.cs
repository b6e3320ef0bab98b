namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The format of a mail archive file: an mbox variant, single EML files or MSG files.
    /// </summary>
    public enum FileSystemArchiveFormatType
    {
        Unknown,
        MboxRd,
        Mboxo,
        Mboxrv,
        Mboxcl,
        Eml,
        Msg
    }
}
