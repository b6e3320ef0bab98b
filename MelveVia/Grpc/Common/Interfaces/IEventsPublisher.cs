/*
 * Declares asynchronous calls that publish migration state, secondary-service, notification,
 * report, export, scan, archive, PowerShell and large-file upload events. Each returns a Task, so
 * callers can await the publish.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Common.Interfaces
{
    public interface IEventsPublisher
    {
        Task PublishOverallStateChanged(string migrationId, MigrationProcessState state);

        /// <summary>
        /// Callers that only report a change in an item's state can leave out the result status and
        /// start-failure flag, which then default to ResultStatus.None and false.
        /// </summary>
        Task PublishStateChanged(
            string migrationId,
            string itemId,
            ResultStatus resultStatus = ResultStatus.None,
            bool failedOnStart = false);

        Task PublishSecondaryServiceMigrationStopped(string migrationId);

        Task PublishSecondaryServiceHeartbeat(Models.Events.HeartbeatEventArgs heartbeatEventArgs);

        Task PublishErrorMessage(ErrorMessageEvent messageEvent);

        Task PublishNewNotification(NewNotificationEvent notification);

        /// <summary>
        /// This call and the next one take no payload, unlike the other publish calls here.
        /// </summary>
        Task PublishSecondaryServiceStoppedEvent();

        Task PublishSecondaryServicesUpdated();

        Task PublishGenerateReportCompleted(GenerateReportCompletedEvent messageEvent);

        Task PublishExportRedisMigrationHistoryCompleted(ExportMigrationHistoryFromRedisToSqliteState state);

        Task PublishEnvironmentScanStateChanged(EnvironmentScanStateChangedEvent messageEvent);

        Task PublishArchivedProjectDeleted(ArchivedProjectDeletedEvent archivedProjectDeletedEvent);

        Task PublishPollingMigrationReadinessScan(PublishPollingMigrationReadinessScanRequest request);

        Task PublishCompleteMigrationReadinessScan(PublishCompleteMigrationReadinessScanRequest request);

        Task PublishStopPowerShellFunction(StopPowerShellFunction request);

        Task PublishLargeFileUploadCompleted(LargeFileUploadCompletedRequest request);
    }
}
