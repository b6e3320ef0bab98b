namespace MelveVia.Migrate.Migration.GroupWise
{
    /// <summary>
    /// What a mailbox rule's action becomes as a filter: none (skipped), archiving, marking as
    /// read, or filing into a folder.
    /// </summary>
    internal enum FilterType
    {
        None,
        Archive,
        Mark_Read,
        Folder
    }
}
