/*
 * Receives POST callbacks from other services, authenticated with the ServiceAuth scheme, and
 * relays each one to the browser event notifier or to the migration readiness helper. The
 * PowerShell stop callback is the only endpoint with real logic. It turns the callback into a
 * result and, for two Azure tenant functions, passes the parsed JSON to the Azure AD service. Only
 * then does it send the browser a stop event. If that processing throws, the browser still gets a
 * stop event with a generic failure status, and the exception is rethrown.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Services.Services;
using MelveVia.Migrate.Common;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ActionResult = Microsoft.AspNetCore.Mvc.ActionResult;
using ObbeNo.Domain.AzureActiveDirectory;
using System.Runtime.ExceptionServices;
using System.Text.Json;

namespace MelveVia.Web.API.Controllers;

/// <summary>
/// The endpoints are hidden from API explorer output, and every route sits under /api/Command.
/// </summary>
[ApiController]
[Route("/api/[controller]")]
[ApiExplorerSettings(IgnoreApi = true)]
[Authorize(AuthenticationSchemes = "ServiceAuth")]
public class CommandController : ControllerBase
{
    private readonly IWebEventsToBrowser _webEventsToBrowser;
    private readonly IPowerShellUtil _powerShellUtil;
    private readonly IAzureAdService _azureAdService;
    private readonly IMigrationReadinessHelper _migrationReadinessHelper;
    private readonly ILogger<CommandController> _logger;

    public CommandController(
        IWebEventsToBrowser webEventsToBrowser,
        IPowerShellUtil powerShellUtil,
        IAzureAdService azureAdService,
        IMigrationReadinessHelper migrationReadinessHelper,
        ILogger<CommandController> logger)
    {
        // Null checks fail at construction, so a missing registration shows up before any callback
        // is handled.
        _webEventsToBrowser = webEventsToBrowser ?? throw new ArgumentNullException(nameof(webEventsToBrowser));
        _powerShellUtil = powerShellUtil ?? throw new ArgumentNullException(nameof(powerShellUtil));
        _azureAdService = azureAdService ?? throw new ArgumentNullException(nameof(azureAdService));
        _migrationReadinessHelper = migrationReadinessHelper ?? throw new ArgumentNullException(nameof(migrationReadinessHelper));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    [HttpPost("stoppowershellfunction")]
    public async Task<ActionResult> StopPowershellFunction(StopPowerShellFunction info)
    {
        // A failed output is forwarded as-is, with no conversion or Azure processing. A null
        // output falls through to GetPowerShellResult like a successful one.
        if (info.Output is not null && !info.Output.Success)
        {
            var powerShellEventResult = new PowerShellEventResult
            {
                EventId = info.Id,
                ConfigurationId = info.ConfigurationId,
                Output = info.Output,
            };
            await OnPowerShellStopped(powerShellEventResult);
            return Ok();
        }

        var result = new PowerShellEventResult();

        try
        {
            // Either step can throw, including ConflictException or PowerShellException from the
            // Azure handlers below.
            result = _powerShellUtil.GetPowerShellResult(info);
            ProcessPowershellResult(info, result);
        }
        catch (Exception ex)
        {
            // Context is read with ?. here, so a missing context does not throw a second time
            // while logging.
            _logger.LogError(ex,
                "Error from PowerShell callback | Function={PowerShellFunction} | InstanceId={InstanceId} | TaskId={TaskId}",
                info.Context?.Function, info.PlatformConnectionId, info.Id);

            // The browser still gets a stop event for this Id, with a fixed message instead of the
            // exception text.
            await OnPowerShellStopped(new PowerShellEventResult
            {
                EventId = info.Id,
                ConfigurationId = info.ConfigurationId,
                Output = new MelveVia.Grpc.Common.Models.ActionResult<PowerShellReturnOutput>
                {
                    Status = new Status(false, "An internal error occurred."),
                }
            });

            // A bare throw keeps the original stack trace, so the request fails after the browser
            // has been notified.
            throw;
        }

        // On success, notification comes after ProcessPowershellResult, so the stop event follows
        // the Azure AD service update.
        await OnPowerShellStopped(result);
        return Ok();
    }

    /// <summary>
    /// Notifier exceptions are logged and swallowed. A notification failure therefore never fails
    /// the callback, and inside the catch block above it cannot replace the exception being
    /// rethrown.
    /// </summary>
    private async Task OnPowerShellStopped(PowerShellEventResult result)
    {
        try
        {
            await _webEventsToBrowser.OnPowerShellStopped(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error calling OnPowerShellStopped for {Id}", result.EventId);
        }
    }

    private void ProcessPowershellResult(StopPowerShellFunction info, PowerShellEventResult result)
    {
        // Functions other than these two cases get no processing, only the stop notification.
        switch (info.Context.Function)
        {
            case Constants.PowerShellActions.ProcessAzureTenantGetAll:
                OnProcessAzureTenantGetAll(info, result);
                break;

            case Constants.PowerShellActions.ProcessAzureTenantGetAllDelegated:
                OnProcessAzureTenantGetAllDelegated(info, result);
                break;
        }
    }

    private void OnProcessAzureTenantGetAll(StopPowerShellFunction info, PowerShellEventResult result)
    {
        // The output's inner Value holds JSON text. A JSON literal null deserializes to null and
        // becomes a ConflictException.
        var azureAppResult = JsonSerializer.Deserialize<AzureAppResult>(result.Output.Value.Value) ?? throw new ConflictException("Unable to cast to AzureAppResult");

        var parameters = info.ContextParameters;

        // The IsDelegated parameter is required, and a missing key throws.
        if (!parameters.TryGetValue(Constants.PowerShellParameterKeys.IsDelegated, out object value))
        {
            throw new PowerShellException("Unable to convert to PlatformConnectionId. Is null.");
        }

        bool isDelegated = false;

        // The value is a JsonElement when the parameters came from JSON, or a bool when set
        // directly. For example, JSON true gives isDelegated = true, while the string "true" has
        // kind String and throws.
        if (value is JsonElement jsonDelegated)
        {
            if (jsonDelegated.ValueKind == JsonValueKind.True) isDelegated = true;
            else if (jsonDelegated.ValueKind == JsonValueKind.False) isDelegated = false;
            else throw new PowerShellException($"Expected a Boolean value, got JSON value kind {jsonDelegated.ValueKind}");
        }
        else if (value is bool parsedBool)
        {
            isDelegated = parsedBool;
        }
        else
        {
            // For a null value, the type name is null, so the message ends after the colon.
            throw new PowerShellException("Unable to parse isDelegated to boolean connection id as: " + value?.GetType().Name);
        }

        _azureAdService.OnAzureAdApplicationCreated(info.PlatformConnectionId, isDelegated, azureAppResult);
    }

    private void OnProcessAzureTenantGetAllDelegated(StopPowerShellFunction info, PowerShellEventResult result)
    {
        // The delegated variant needs no IsDelegated flag; it uses only the connection id and the
        // parsed result.
        var delegatedAppResult = JsonSerializer.Deserialize<AzureAppResultDelegated>(result.Output.Value.Value) ?? throw new ConflictException("Unable to cast to AzureAppResultDelegated");

        _azureAdService.OnAzureAdDelegatedApplicationCreated(info.PlatformConnectionId, delegatedAppResult);
    }

    [HttpPost("environmentscanstatechanged")]
    public ActionResult EnvironmentScanStateChanged(EnvironmentScanStateChangedInfo info)
    {
        // This endpoint and the ones after it are plain relays that return 200 once the call
        // returns; exceptions propagate as request failures.
        _webEventsToBrowser.OnEnvironmentScanStateChanged(info);
        return Ok();
    }

    [HttpPost("largefileuploadcompleted")]
    public ActionResult LargeFileUploadCompleted(LargeFileUploadCompletedRequest info)
    {
        // The four fields are copied into event args, so the notifier never sees the request type.
        ThrowIf.Argument.IsNull(info, nameof(info));

        var eventArgs = new LargeFileUploadCompletedEventArgs()
        {
            Id = info.Id,
            SignedUrl = info.SignedUrl,
            State = info.State,
            FileName = info.FileName
        };

        _webEventsToBrowser.OnLargeFileUploadCompleted(eventArgs);
        return Ok();
    }

    [HttpPost("secondarymigrationservicesupdated")]
    public ActionResult SecondaryMigrationServicesUpdated()
    {
        // There is no request body; the notifier is only told that something changed.
        _webEventsToBrowser.OnSlavesUpdated();
        return Ok();
    }

    [HttpPost("newnotification")]
    public ActionResult NewNotification(NewNotificationInfo info)
    {
        _webEventsToBrowser.OnNewNotification(info);
        return Ok();
    }

    [HttpPost("pollingmigrationreadinessscan")]
    public ActionResult PollingMigrationReadinessScan(PublishPollingMigrationReadinessScanRequest info)
    {
        // Readiness callbacks go to the readiness helper rather than straight to the notifier.
        _migrationReadinessHelper.PollingScan(info);
        return Ok();
    }

    [HttpPost("migrationreadinesscompleted")]
    public ActionResult MigrationReadinessCompleted(PublishCompleteMigrationReadinessScanRequest info)
    {
        _migrationReadinessHelper.CompletedScan(info);
        return Ok();
    }

    [HttpPost("overallstatechanged")]
    public ActionResult OverallStateChanged(OverallMigrationStateInfo info)
    {
        _webEventsToBrowser.OnMigrationStateChanged(info);
        return Ok();
    }

    [HttpPost("generatereportcompleted")]
    public ActionResult GenerateReportCompleted(GenerateReportCompletedInfo info)
    {
        _webEventsToBrowser.OnGenerateReportCompleted(info);
        return Ok();
    }

    /// <summary>
    /// Callers use the route "archiveprojectdeleted", not the method name. The notifier call is
    /// awaited, so its failure fails the request.
    /// </summary>
    [HttpPost("archiveprojectdeleted")]
    public async Task<ActionResult> ArchivedProjectDeleted(ArchivedProjectDeletedInfo info)
    {
        await _webEventsToBrowser.OnArchivedProjectDeleted(info);
        return Ok();
    }

    [HttpPost("exportredismigrationhistorycompleted")]
    public async Task<ActionResult> ExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedInfo info)
    {
        // The method awaits the notifier before returning 200, unlike the synchronous relays
        // above.
        await _webEventsToBrowser.OnExportRedisMigrationHistoryCompleted(info);
        return Ok();
    }
}
