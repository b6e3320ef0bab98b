namespace MelveVia.Migrate.Migration.Core.Coop
{
    /// <summary>
    /// The entity types that the synchronisation state of the work mode is published under.
    /// </summary>
    public static class WorkModeNames
    {
        public const string MailItemSyncState = "MailItemSyncState";
        public const string CategoryMapping = "CategoryMapping";
    }

    /// <summary>
    /// The entity types that the synchronisation state of the manual mode is published under.
    /// </summary>
    public static class ManualModeNames
    {
        public const string DeltaToken = "DeltaToken";
        public const string FolderMapping = "FolderMapping";
    }
}
