/*
 * Contract for starting, stopping, restarting and killing per-item migration work, keyed by a
 * string id and a ParallelMigrationType. It also exposes the items in progress and the customer,
 * configuration name and optional start date the work runs under.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.MigrationProcess.Interfaces
{
    public interface IProcessController
    {
        void StartMigrateItem(string id, bool preMigrationStepFail, ParallelMigrationType parallelMigrationType = ParallelMigrationType.Primary, bool retryFailedItemsMode = false);
        void StopAll(bool isShutdown);
        bool StopMigrateItem(string id, ParallelMigrationType parallelMigrationType);
        void RestartMigrateItem(string id, string slaveId, bool enableTrace = false, ParallelMigrationType parallelMigrationType = ParallelMigrationType.Primary, bool retryFailedItemsMode = false);
        int CurrentlyProcessingItemsCount { get; }
        List<SecondaryServiceProcessingItem> CurrentlyProcessingItems { get; }
        /// <summary>
        /// This is a plain method, not IDisposable, so a using block will not call it.
        /// </summary>
        void Dispose(bool isShutdown);
        void KillMigrationProcess(string id);
        Guid CustomerId { get; set; }
        string ConfigurationName { get; set; }
        DateTime? MigrationStartDate { get; set; }
    }
}
