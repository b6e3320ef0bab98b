using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Represents a service for managing secondary migration flows
    /// </summary>
    public interface ISecondaryMigrationService
    {
        /// <summary>
        /// Dispose migration processing providers, migration process
        /// </summary>
        /// <param name="isShutdown">App is closing</param>
        void Dispose(bool isShutdown);

        /// <summary>
        /// Stops the migration that is currently running for given client's project
        /// </summary>
        /// <param name="migrationId"></param>
        /// <param name="stopReason"></param>
        /// <exception cref="InvalidSettingsException">If any of the necessary settings for migration are incorrect or missing</exception>
        void Stop(string migrationId, StopReason stopReason = StopReason.None);

        /// <summary>
        /// Starts item migration
        /// </summary>
        /// <param name="item"></param>
        void StartItemMigration(ItemToMigrate item);

        /// <summary>
        /// Stops migration item
        /// </summary>
        /// <param name="item"></param>
        void StopMigrateItem(ItemToMigrate item);

        /// <summary>
        /// Restart item migration
        /// </summary>
        /// <param name="item">Item</param>
        /// <returns>True if migration has scheduled migration item restart.</returns>
        void RestartMigrateItem(ItemToMigrate item);

        /// <summary>
        /// Migration completed callback from primary with migration id
        /// </summary>
        /// <param name="migrationId"></param>
        void MigrationCompleted(string migrationId);

        /// <summary>
        /// Kill the current specific migration item process
        /// </summary>
        /// <param name="migrationId"></param>
        /// <param name="id"></param>
        void KillMigrationItemProcess(string migrationId, string id);

        /// <summary>
        /// Gets the total amount of the current active secondary migration workers
        /// </summary>
        /// <returns></returns>
        int GetTotalActiveMigrationWorkers();
    }
}
