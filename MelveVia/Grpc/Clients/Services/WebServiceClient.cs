using System.Text.Json;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using EnsureThat;

namespace MelveVia.Grpc.Clients.Services;

/// <summary>
/// Each Publish method keeps the same order: argument check, trace log, then a POST of the JSON
/// body to the web API's callback of the event (api/Command). A null request throws before
/// anything is logged or sent.
/// </summary>
public class WebServiceClient : IWebServiceClient
{
    /// <summary>
    /// One static logger is shared by all instances. Its name is fixed, so log filtering depends on
    /// this exact string.
    /// </summary>
    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("WebServiceClient");
    private readonly IWebServiceWebClient _webServiceWebClient;

    /// <summary>
    ///     Initializes a new instance of the <see cref="WebServiceClient" /> class.
    /// </summary>
    /// <param name="webServiceWebClient">The web service web client.</param>
    public WebServiceClient(IWebServiceWebClient webServiceWebClient)
    {
        // The dependency is required. A null client throws here rather than on the first publish,
        // but the exception carries no parameter name.
        _webServiceWebClient = webServiceWebClient ?? throw new ArgumentNullException();
    }

    /// <summary>
    ///     Publish archived project deleted.
    /// </summary>
    /// <param name="request">The request.</param>
    public async Task PublishArchivedProjectDeleted(ArchivedProjectDeletedInfo request)
    {
        // The check runs before serialization, so a null request never becomes the JSON literal
        // null in a POST body.
        EnsureArg.IsNotNull(request, nameof(request));
        // The trace entry logs only the method name, never the request content.
        _logger.Trace("PublishArchivedProjectDeleted");
        // Serialization uses the default System.Text.Json options, so property names keep their
        // declared casing and the endpoint has to match that.
        await _webServiceWebClient.MakePostRequest(
            "/api/Command/archiveprojectdeleted",
            JsonSerializer.Serialize(request));
    }

    /// <summary>
    ///     Publish environment scan state changed.
    /// </summary>
    /// <param name="request">The request.</param>
    public async Task PublishEnvironmentScanStateChanged(EnvironmentScanStateChangedInfo request)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        _logger.Trace("PublishEnvironmentScanStateChanged");
        await _webServiceWebClient.MakePostRequest(
            "/api/Command/environmentscanstatechanged",
            JsonSerializer.Serialize(request));
    }

    /// <summary>
    ///     Publish export redis migration history completed.
    /// </summary>
    /// <param name="request">The request.</param>
    public async Task PublishExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedInfo request)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        _logger.Trace("PublishExportRedisMigrationHistoryCompleted");
        await _webServiceWebClient.MakePostRequest(
            "/api/Command/exportredismigrationhistorycompleted",
            JsonSerializer.Serialize(request));
    }

    /// <summary>
    ///     Publish generate report completed.
    /// </summary>
    /// <param name="request">The request.</param>
    public async Task PublishGenerateReportCompleted(GenerateReportCompletedInfo request)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        _logger.Trace("PublishGenerateReportCompleted");
        await _webServiceWebClient.MakePostRequest(
            "/api/Command/generatereportcompleted",
            JsonSerializer.Serialize(request));
    }

    /// <summary>
    ///     Publish new notification.
    /// </summary>
    /// <param name="request">The request.</param>
    public async Task PublishNewNotification(NewNotificationInfo request)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        _logger.Trace("PublishNewNotification");
        await _webServiceWebClient.MakePostRequest(
            "/api/Command/newnotification", JsonSerializer.Serialize(request));
    }

    /// <summary>
    ///     Publish overall state changed.
    /// </summary>
    /// <param name="request">The request.</param>
    public async Task PublishOverallStateChanged(OverallMigrationStateInfo request)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        _logger.Trace("PublishOverallStateChanged");
        await _webServiceWebClient.MakePostRequest(
            "/api/Command/overallstatechanged", JsonSerializer.Serialize(request));
    }

    /// <summary>
    ///     Publish polling migration readiness scan.
    /// </summary>
    /// <param name="request">The request.</param>
    public async Task PublishPollingMigrationReadinessScan(PublishPollingMigrationReadinessScanRequest request)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        _logger.Trace("PublishPollingMigrationReadinessScan");
        await _webServiceWebClient.MakePostRequest(
            "/api/Command/pollingmigrationreadinessscan", JsonSerializer.Serialize(request));
    }

    /// <summary>
    ///     Publish migration readiness completed.
    /// </summary>
    /// <param name="request">The request.</param>
    public async Task PublishMigrationReadinessCompleted(PublishCompleteMigrationReadinessScanRequest request)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        _logger.Trace("PublishMigrationReadinessCompleted");
        await _webServiceWebClient.MakePostRequest(
            "/api/Command/migrationreadinesscompleted", JsonSerializer.Serialize(request));
    }

    /// <summary>
    ///     Publish secondary migration services updated.
    /// </summary>
    public async Task PublishSecondaryMigrationServicesUpdated()
    {
        // This event has no payload, so there is nothing to check and no serialization step.
        _logger.Trace("PublishSecondaryMigrationServicesUpdated");
        // The body is an empty string, not serialized JSON, so the endpoint must accept an empty
        // POST body.
        await _webServiceWebClient.MakePostRequest(
            "/api/Command/secondarymigrationservicesupdated", string.Empty);
    }

    /// <summary>
    ///     Publish stop power shell function.
    /// </summary>
    /// <param name="request">The request.</param>
    public async Task PublishStopPowerShellFunction(StopPowerShellFunction request)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        _logger.Trace("PublishStopPowerShellFunction");
        await _webServiceWebClient.MakePostRequest(
            "/api/Command/stoppowershellfunction", JsonSerializer.Serialize(request));
    }

    /// <summary>
    ///     Publish large file upload completed.
    /// </summary>
    /// <param name="request">The request.</param>
    public async Task PublishLargeFileUploadCompleted(LargeFileUploadCompletedRequest request)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        _logger.Trace("PublishLargeFileUploadCompleted");
        await _webServiceWebClient.MakePostRequest(
            "/api/Command/largefileuploadcompleted", JsonSerializer.Serialize(request));
    }
}
