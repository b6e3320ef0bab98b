/*
 * Exposes authenticated HTTP endpoints for migration services: listing them, upgrading, starting,
 * stopping or restarting the one on a named machine, and reading that machine's event logs. Each
 * action hands its bound request, or only its machine name, to one injected helper that does all
 * the work, and wraps what comes back in a 200 response. The four POST actions carry audit filters
 * with an action key and an error key, listing also sets the authorization-type filter to None,
 * and the event log query has neither. Exceptions from the helper are not caught here, so they
 * leave the action unchanged.
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.Common;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using EventLogsPage = MelveVia.Grpc.Common.Models.EventLogsPage;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Common.User;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVia.Web.API.Controllers
{
    /// <summary>
    /// Class-level Authorize applies to every action, and each action also adds a PermissionFilter
    /// for UserRole.User. The route template resolves to api/ServiceManager, so listing is GET
    /// api/ServiceManager/get-migration-services.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class ServiceManagerController : ControllerBase
    {
        /// <summary>
        /// This is the controller's only field, so the controller keeps no state between requests.
        /// </summary>
        private readonly IServiceManagerHelper _serviceManagerHelper;

        public ServiceManagerController(IServiceManagerHelper serviceManagerHelper)
        {
            // Throwing here makes a missing helper fail when the controller is created rather than
            // inside an action.
            _serviceManagerHelper = serviceManagerHelper ?? throw new ArgumentNullException(nameof(serviceManagerHelper));
        }

        [HttpGet("get-migration-services")]
        [EndpointSummary("Get migration services")]
        [EndpointDescription("Returns a paginated list of all registered migration services (primary and secondary) in the system. Supports filtering by service ID, sorting, and pagination. Each service includes its current state, version, and whether it requires an upgrade to match the primary service version.")]
        [ProducesResponseType(typeof(List<RemoteConnectionDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.User)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult<GetMigrationServicesResponse> GetMigrationServices([FromQuery] GetMigrationServicesRequest request)
        {
            // The query string is bound into the request object, and the helper is called
            // synchronously, so this request's thread waits until the list is built.
            var response = _serviceManagerHelper.GetMigrationServices(request);
            return Ok(response);
        }

        [HttpPost("upgrade-migration-service")]
        [EndpointSummary("Upgrade secondary migration service on specific machine")]
        [EndpointDescription("Upgrades the secondary migration service on the specified machine to match the primary service version. The upgrade is skipped if the secondary is already at or above the primary's version.")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.User)]
        [AuditTypeFilter("Audit_UpgradeService_Action", "Audit_UpgradeService_Error")]
        public async Task<ActionResult> UpgradeMigrationService([FromBody] ServiceActionRequest request)
        {
            // Only MachineName is forwarded. The awaited call's result is not used, so an upgrade
            // that the helper skips and one it performs both produce the same empty 200.
            await _serviceManagerHelper.UpgradeMigrationService(request.MachineName);
            return Ok();
        }

        [HttpPost("start-migration-service")]
        [EndpointSummary("Start migration service")]
        [EndpointDescription("Start migration service on specific machine.")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.User)]
        [AuditTypeFilter("Audit_StartService_Action", "Audit_StartService_Error")]
        public async Task<ActionResult> StartMigrationService([FromBody] ServiceActionRequest request)
        {
            // Same shape as the upgrade action, with only the machine name forwarded and an empty
            // 200 once the helper completes. Only the audit keys tell start apart from the other
            // service actions.
            await _serviceManagerHelper.StartMigrationService(request.MachineName);
            return Ok();
        }

        [HttpPost("stop-migration-service")]
        [EndpointSummary("Stop migration service")]
        [EndpointDescription("Stop migration service on specific machine.")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.User)]
        [AuditTypeFilter("Audit_StopService_Action", "Audit_StopService_Error")]
        public async Task<ActionResult> StopMigrationService([FromBody] ServiceActionRequest request)
        {
            // Stopping follows the same path as starting. Whatever state the service reaches is
            // not reported back; the caller learns only that the helper finished without throwing.
            await _serviceManagerHelper.StopMigrationService(request.MachineName);
            return Ok();
        }

        [HttpPost("restart-migration-service")]
        [EndpointSummary("Restart migration service")]
        [EndpointDescription("Restart migration service on specified machine.")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.User)]
        [AuditTypeFilter("Audit_RestartService_Action", "Audit_RestartService_Error")]
        public async Task<ActionResult> RestartMigrationService([FromBody] ServiceActionRequest request)
        {
            // Restart is a single helper call, not a stop followed by a start from this
            // controller, so the order of those steps is up to the helper.
            await _serviceManagerHelper.RestartMigrationService(request.MachineName);
            return Ok();
        }

        /// <summary>
        /// Unlike the service actions, this read has no audit filter, so queries leave no audit
        /// entry from this controller.
        /// </summary>
        [HttpGet("get-latest-events")]
        [EndpointSummary("Get the latest event log for the migration service")]
        [EndpointDescription("Retrieves paginated event logs from the specified migration service machine. Supports filtering by minimum severity level (Info, Warning, Error, Fatal) and pagination via NextPageToken.")]
        [ProducesResponseType(typeof(List<EventLogsPage>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.User)]
        public async Task<ActionResult<EventLogsPage>> GetLatestEvents([FromQuery] GetEventLogsRequest request)
        {
            // The whole query object, including any severity and page token fields, goes to the
            // helper, and its page is returned as is, with no filtering or paging added here.
            var value = await _serviceManagerHelper.GetEventLogs(request);
            return Ok(value);
        }
    }
}
