/*
 * Contract for starting, checking and cancelling a background migration-queue monitor; force
 * restarts a monitor that is already running.
 */
namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IAzureMessageQueueMonitor
    {
        void Initialise(string message = "Initialise Message Queue", bool force = false);
        void ThrowIfError();
        void CancelMonitorMigrationQueue();
    }
}
