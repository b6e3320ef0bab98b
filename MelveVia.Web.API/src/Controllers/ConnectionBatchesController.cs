/*
 * Exposes HTTP endpoints that create, update, copy, delete, tag and summarize connection batches.
 * Each action binds one request object and passes it whole to the injected
 * IConnectionBatchesHelper. The controller keeps only that helper reference, so calls share no
 * state and need no order beyond what the helper enforces on its data. Two actions, create and the
 * project overview, authorize against ProjectDataAccess, and the rest use ConfigurationDataAccess.
 * Every action except the overview also carries an AuditTypeFilter with an action key and an error
 * key.
 */
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;

namespace MelveVia.Web.API.Controllers
{
    /// <summary>
    /// Routes resolve to api/ConnectionBatches plus each action's template, and the class-level
    /// Authorize requires an authenticated caller for every action.
    /// </summary>
    [Route("api/[controller]")]
    [Authorize]
    [ApiController]
    public class ConnectionBatchesController : ControllerBase
    {
        private readonly IConnectionBatchesHelper _connectionBatchesHelper;

        public ConnectionBatchesController(IConnectionBatchesHelper connectionBatchesHelper)
        {
            // Failing in the constructor surfaces a missing dependency registration when the
            // controller is created, rather than on the first request that uses it.
            _connectionBatchesHelper = connectionBatchesHelper ?? throw new ArgumentNullException(nameof(connectionBatchesHelper));
        }

        [HttpPost("create-connection-batch")]
        [ProducesResponseType(typeof(Guid), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [AuditTypeFilter("Audit_Create_Project_Connection_Configuration_Action", "Audit_Create_Project_Connection_Configuration_Error")]
        [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
        [Microsoft.AspNetCore.Http.EndpointSummary("Create connection batch")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Creates a new connection batch (configuration) within a project by linking a source and destination connection. The batch name must be unique within the project. Returns the new configuration ID.")]
        public ActionResult<Guid> CreateConnectionBatch([FromBody][AuthorizationMap(ParameterMap.ComplexObject)] CreateConnectionBatchRequest request)
        {
            // This action runs synchronously, and the helper returns the new configuration id,
            // which becomes the 200 body. Any exception the helper throws skips Ok and leaves the
            // response to whatever error handling the pipeline has.
            var id = _connectionBatchesHelper.CreateConnectionBatch(request);
            return Ok(id);
        }

        [HttpDelete("delete-connection-batch")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [AuditTypeFilter("Audit_Delete_Configuration_Action", "Audit_Delete_Project_Configuration_Error")]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [Microsoft.AspNetCore.Http.EndpointSummary("Delete connection batch")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Deletes an existing connection batch configuration and all associated migration items")]
        public ActionResult DeleteConnectionBatch([FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] DeleteConnectionBatchRequest request)
        {
            // The helper returns nothing, so success is signalled only by reaching Ok with an
            // empty body; the only way for a failure to leave this action is as an exception from
            // the helper.
            _connectionBatchesHelper.DeleteConnectionBatch(request);
            return Ok();
        }

        /// <summary>
        /// projectId is a route segment, while the request parameter has no FromQuery or FromBody
        /// attribute. Its binding source is therefore left to ApiController inference rather than
        /// stated as in the other actions.
        /// </summary>
        [HttpGet("project-batches-overview/{projectId}")]
        [ProducesResponseType(typeof(GetProjectBatchesOverviewResponse), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
        [Microsoft.AspNetCore.Http.EndpointSummary("Get project batches overview")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Gets an overview of all connection batches within a project, including statistics and status information")]
        public async Task<ActionResult<GetProjectBatchesOverviewResponse>> GetProjectConnectionBatchesOverview([AuthorizationMap(ParameterMap.ComplexObject)] GetProjectConnectionBatchesOverviewRequest request)
        {
            // The call is awaited so the request thread is freed while the helper builds the
            // overview, and the result is returned unchanged.
            var data = await _connectionBatchesHelper.GetProjectConnectionBatchesOverview(request);
            return Ok(data);
        }

        [HttpPut("update-connection-batch")]
        [ProducesResponseType(typeof(Guid), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [AuditTypeFilter("Audit_Edit_Project_Connection_Configuration_Action", "Audit_Edit_Project_Connection_Configuration_Error")]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [Microsoft.AspNetCore.Http.EndpointSummary("Update connection batch")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Updates the metadata existing connection batch.")]
        public ActionResult<Guid> UpdateConnectionBatch([FromBody][AuthorizationMap(ParameterMap.ComplexObject)] UpdateConnectionBatchRequest request)
        {
            // This action is declared to return a Guid like create; the value is whatever id the
            // helper reports for the updated batch, passed through without checks.
            var id = _connectionBatchesHelper.UpdateConnectionBatch(request);
            return Ok(id);
        }

        [HttpPost("copy-to-new-batch")]
        [ProducesResponseType(typeof(Guid), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [AuditTypeFilter("Audit_Copy_To_New_Batch_Configuration_Action", "Audit_Copy_To_New_Batch_Configuration_Error")]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [Microsoft.AspNetCore.Http.EndpointSummary("Copy to new batch")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Creates a new connection batch by copying selected migration items from an existing batch. All specified migration items must belong to the same source configuration. The new batch inherits the source and destination connections, project association, and configuration files from the original batch. The Type parameter controls what happens to the original migration items after copying: 'Delete' removes them from the source batch, while 'Disable' marks them as excluded from migration (Migrate=false). Returns the new configuration ID.")]
        public ActionResult<Guid> CopyToNewBatch([FromBody][AuthorizationMap(ParameterMap.ComplexObject)] CopyToNewBatchRequest request)
        {
            // The rules in the endpoint description, such as the single source configuration and
            // the Delete or Disable handling of the original items, are left to the helper. This
            // action only forwards the request and returns the new id.
            var id = _connectionBatchesHelper.CopyToNewBatch(request);
            return Ok(id);
        }

        /// <summary>
        /// This action uses POST even though it modifies an existing batch, so clients must send
        /// POST to update-batch-tags, unlike the PUT used by update-connection-batch.
        /// </summary>
        [HttpPost("update-batch-tags")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [AuditTypeFilter("Audit_Update_Batch_Tags", "Audit_Update_Batch_Tags_Error")]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [Microsoft.AspNetCore.Http.EndpointSummary("Update connection batch tags")]
        [Microsoft.AspNetCore.Http.EndpointDescription("Updates the tags associated with a specific connection batch configuration. This allows modifying or replacing the set of tags used to categorize or filter the batch.")]
        public ActionResult UpdateBatchTags([FromBody][AuthorizationMap(ParameterMap.ComplexObject)] UpdateBatchTagsRequest request)
        {
            // The action name and the helper method differ (UpdateBatchTags against
            // UpdateConfigurationBatchTags). The helper returns nothing, so an empty Ok means the
            // update completed without throwing.
            _connectionBatchesHelper.UpdateConfigurationBatchTags(request);
            return Ok();
        }
    }
}
