/*
 * Declares notifications published to the web service. Events cover a deleted archived project,
 * scan and overall migration state changes, finished reports, Redis history exports and large file
 * uploads, new notifications, readiness scan progress and completion, and PowerShell function
 * stops. Only PublishSecondaryMigrationServicesUpdated carries no payload.
 */
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;

namespace MelveVia.Grpc.Clients.Interfaces;

public interface IWebServiceClient
{
    Task PublishArchivedProjectDeleted(ArchivedProjectDeletedInfo request);

    Task PublishEnvironmentScanStateChanged(EnvironmentScanStateChangedInfo request);

    Task PublishExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedInfo request);

    Task PublishGenerateReportCompleted(GenerateReportCompletedInfo request);

    Task PublishNewNotification(NewNotificationInfo request);

    Task PublishOverallStateChanged(OverallMigrationStateInfo request);

    Task PublishSecondaryMigrationServicesUpdated();

    Task PublishPollingMigrationReadinessScan(PublishPollingMigrationReadinessScanRequest request);

    Task PublishMigrationReadinessCompleted(PublishCompleteMigrationReadinessScanRequest request);

    Task PublishStopPowerShellFunction(StopPowerShellFunction request);

    Task PublishLargeFileUploadCompleted(LargeFileUploadCompletedRequest request);
}
