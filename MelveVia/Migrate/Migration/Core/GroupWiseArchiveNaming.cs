namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The folder that GroupWise archive items go to.
    /// </summary>
    public enum GroupWiseArchiveNaming
    {
        ArchiveDefaultDot,
        ArchiveDefaultSlash,
        ArchiveMailbox
    }
}
