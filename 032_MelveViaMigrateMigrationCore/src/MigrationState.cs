namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The states a migration or item run can report, from None to Purging.
    /// </summary>
    public enum MigrationState
    {
        None,
        InProgress,
        Waiting,
        Warning,
        Success,
        Failed,
        Stopped,
        Purging
    }
}
