namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Which of a mailbox's stores a GroupWise or Notes migration takes: the primary mailbox, its
    /// archives or both; Notes names its archive kinds separately.
    /// </summary>
    public enum ArchiveMigration
    {
        Primary,
        Archive,
        Both,
        BaseArchive,
        SpoolArchive,
        TemplateAndBase,

        // Other spellings that callers use for the values above.
        NoArchive = Primary,
        Skip = Primary,
        ArchiveOnly = Archive,
        All = Both,
    }
}
