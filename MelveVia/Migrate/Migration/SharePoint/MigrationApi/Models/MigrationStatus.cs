namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models
{
    /// <summary>
    /// The event names of the migration job queue's messages, read and written by name.
    /// </summary>
    public enum MigrationStatus
    {
        JobQueued,
        JobStart,
        JobEnd,
        JobLogFileCreate,
        JobError,
        JobFatalError,
        JobWarning,
        JobImportant,
        JobPostponed,
        JobRestart,
        JobCancelled,
        JobDeleted,
        FinishManifestFileUpload,
    }
}
