namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Where the messages of a mail archive are filed at the destination.
    /// </summary>
    public enum FileSystemArchiveDestinationFolderType
    {
        WellKnownFolder,
        Labels,
        WellKnownFolderPerArchiveName,
        WellKnownFolderPerTopFolderName,
        ArchiveNameAndLabels,
        TopFolderAndLabels
    }
}
