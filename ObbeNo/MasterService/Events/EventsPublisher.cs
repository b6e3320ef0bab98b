/*
 * Each public method wraps one client call in a lambda and hands it to SendToPrimary or SendToWeb.
 * Those helpers ask the shared clients factory for the matching client, await the call, and turn
 * any exception into log lines. Methods that publish to the web API mostly copy an event's fields
 * into the info type the web client takes, while the secondary's methods add this machine's
 * ServiceId. The returned task therefore completes without an exception whether or not the event
 * arrived, so a caller may await it or discard it. Beyond the factory, the class keeps no state
 * between calls.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using NLog;

namespace ObbeNo.MasterService.Events;

/// <summary>
/// Sends the migration service's events on: a secondary's events (item states, stops, heartbeats,
/// errors) to the primary service over gRPC, and the primary's events (overall states,
/// notifications, scans, reports) to the web API through its web service client. A failed send is
/// logged, not thrown: the callers do not wait for the events they publish.
/// </summary>
public class EventsPublisher : IEventsPublisher
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(EventsPublisher));

    private readonly IGrpcClientsFactory _grpcClientsFactory;

    public EventsPublisher(IGrpcClientsFactory grpcClientsFactory)
    {
        // The factory is the only dependency, so a null one fails here at construction rather than
        // at the first publish.
        _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
    }

    /// <summary>
    /// The name under which this machine's secondary service reports to the primary.
    /// </summary>
    public static string ServiceId => Environment.MachineName;

    /// <summary>
    /// The web call takes an info object, so the migration id and the state are packed into one
    /// here.
    /// </summary>
    public Task PublishOverallStateChanged(string migrationId, MigrationProcessState state) =>
        SendToWeb(c => c.PublishOverallStateChanged(new OverallMigrationStateInfo { MigrationId = migrationId, State = state }));

    /// <summary>
    /// The secondary names itself with ServiceId so the primary can tell whose item changed. Left
    /// at their defaults, the arguments send ResultStatus.None and no start failure.
    /// </summary>
    public Task PublishStateChanged(string migrationId, string itemId, ResultStatus resultStatus = ResultStatus.None, bool failedOnStart = false) =>
        SendToPrimary(c => c.PublishStateChanged(migrationId, ServiceId, itemId, resultStatus, failedOnStart));

    public Task PublishSecondaryServiceMigrationStopped(string migrationId) =>
        SendToPrimary(c => c.PublishMigrationStopped(migrationId, ServiceId));

    public Task PublishSecondaryServiceHeartbeat(HeartbeatEventArgs heartbeatEventArgs) =>
        SendToPrimary(c => c.PublishSecondaryMigrationServiceHeartbeat(heartbeatEventArgs));

    public Task PublishErrorMessage(ErrorMessageEvent messageEvent) =>
        SendToPrimary(c => c.OnSecondaryMigrationServiceError(messageEvent));

    public Task PublishNewNotification(NewNotificationEvent notification) =>
        SendToWeb(c => c.PublishNewNotification(notification));

    /// <summary>
    /// The stop time is taken in UTC when this method is called, not when the primary receives it.
    /// </summary>
    public Task PublishSecondaryServiceStoppedEvent() =>
        SendToPrimary(c => c.PublishSecondaryMigrationStoppedEvent(ServiceId, DateTime.UtcNow));

    public Task PublishSecondaryServicesUpdated() =>
        SendToWeb(c => c.PublishSecondaryMigrationServicesUpdated());

    /// <summary>
    /// Copies the event field by field, and the event's State goes out as GenerateReportState.
    /// </summary>
    public Task PublishGenerateReportCompleted(GenerateReportCompletedEvent messageEvent) =>
        SendToWeb(c => c.PublishGenerateReportCompleted(new GenerateReportCompletedInfo
        {
            ConfigurationId = messageEvent.ConfigurationId,
            MigrationItemId = messageEvent.MigrationItemId,
            GenerateReportState = messageEvent.State,
            GeneratedOn = messageEvent.GeneratedOn,
            IsFailureItemsReport = messageEvent.IsFailureItemsReport
        }));

    public Task PublishExportRedisMigrationHistoryCompleted(ExportMigrationHistoryFromRedisToSqliteState state) =>
        SendToWeb(c => c.PublishExportRedisMigrationHistoryCompleted(new ExportRedisMigrationHistoryCompletedInfo { State = state }));

    public Task PublishEnvironmentScanStateChanged(EnvironmentScanStateChangedEvent messageEvent) =>
        SendToWeb(c => c.PublishEnvironmentScanStateChanged(new EnvironmentScanStateChangedInfo
        {
            ConfigurationId = messageEvent.ConfigurationId,
            State = messageEvent.State,
            ProjectId = messageEvent.ProjectId,
            SourceConnectionId = messageEvent.SourceConnectionId,
            DomainScanEnvironment = messageEvent.DomainScanEnvironment
        }));

    public Task PublishArchivedProjectDeleted(ArchivedProjectDeletedEvent archivedProjectDeletedEvent) =>
        SendToWeb(c => c.PublishArchivedProjectDeleted(new ArchivedProjectDeletedInfo { ProjectId = archivedProjectDeletedEvent.ProjectId }));

    public Task PublishPollingMigrationReadinessScan(PublishPollingMigrationReadinessScanRequest request) =>
        SendToWeb(c => c.PublishPollingMigrationReadinessScan(request));

    /// <summary>
    /// Goes to the web client's PublishMigrationReadinessCompleted, whose name differs from this
    /// method's; the request is passed on unchanged.
    /// </summary>
    public Task PublishCompleteMigrationReadinessScan(PublishCompleteMigrationReadinessScanRequest request) =>
        SendToWeb(c => c.PublishMigrationReadinessCompleted(request));

    public Task PublishStopPowerShellFunction(StopPowerShellFunction request) =>
        SendToWeb(c => c.PublishStopPowerShellFunction(request));

    public Task PublishLargeFileUploadCompleted(LargeFileUploadCompletedRequest request) =>
        SendToWeb(c => c.PublishLargeFileUploadCompleted(request));

    /// <summary>
    /// CallerMemberName fills eventName with the public method that called this helper, for example
    /// "PublishStateChanged", so the warning names the event that was not delivered.
    /// </summary>
    private async Task SendToPrimary(Func<IPrimaryMigrationServiceClient, Task> send, [System.Runtime.CompilerServices.CallerMemberName] string eventName = "")
    {
        try
        {
            // The client is requested inside the try, so a failure to build it is logged the same
            // way as a failed call.
            await send(_grpcClientsFactory.BuildPrimaryMigrationServiceClient());
        }
        catch (Exception ex)
        {
            // Only the exception's message goes into the warning; the full exception, with its
            // stack, is logged at debug level on the next line.
            Logger.Warn("Failed to send {0} to the primary service: {1}", eventName, ex.Message);
            Logger.Debug(ex);
        }
    }

    /// <summary>
    /// Follows the same pattern as SendToPrimary, but uses the web service client and writes a
    /// warning that names the web API.
    /// </summary>
    private async Task SendToWeb(Func<IWebServiceClient, Task> send, [System.Runtime.CompilerServices.CallerMemberName] string eventName = "")
    {
        try
        {
            await send(_grpcClientsFactory.BuildWebServiceClient());
        }
        catch (Exception ex)
        {
            Logger.Warn("Failed to send {0} to the web API: {1}", eventName, ex.Message);
            Logger.Debug(ex);
        }
    }
}
