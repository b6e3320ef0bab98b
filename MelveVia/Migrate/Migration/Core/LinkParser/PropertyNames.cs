namespace MelveVia.Migrate.Migration.Core.LinkParser
{
    /// <summary>
    /// The user statistics fields that a pre-migration phase records its result in.
    /// </summary>
    public static class PropertyNames
    {
        public const string MigrationPhase = "MigrationPhase";
        public const string MigrationStatus = "MigrationStatus";
    }

    /// <summary>
    /// The phases that run before a user's migration.
    /// </summary>
    public enum MigrationPhaseTypes
    {
        ServiceLinkParser
    }
}
