namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Where the messages of a Google Vault export are filed at the destination.
    /// </summary>
    public enum GoogleVaultArchiveDestinationFolderType
    {
        WellKnownFolder,
        Labels
    }
}
