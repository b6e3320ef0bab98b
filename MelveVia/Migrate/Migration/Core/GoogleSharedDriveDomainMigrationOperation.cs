namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// How shared drives are migrated between domains. No caller names a value yet.
    /// </summary>
    public enum GoogleSharedDriveDomainMigrationOperation
    {
    }
}
