/*
 * Exposes three endpoints under api/EmailTemplates: one reads a project's template data, one
 * changes a template's enabled status and one saves a template. Each action forwards its bound
 * request to the injected IEmailTemplatesHelper and wraps the helper's result in a 200 response.
 * The helper reference is the only state the controller holds, and the endpoints need no call
 * order. Every action carries the ProjectDataAccess authorization filter, and its request
 * parameter is marked with a ComplexObject authorization map. The two POST actions share the same
 * audit filter resource keys.
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Controllers;

[Route("api/[controller]")]
[ApiController]
[Authorize]
public class EmailTemplatesController : ControllerBase
{
    /// <summary>
    /// The only collaborator: all data access and validation beyond model binding happens behind
    /// this interface.
    /// </summary>
    private readonly IEmailTemplatesHelper _emailTemplatesHelper;

    public EmailTemplatesController(IEmailTemplatesHelper emailTemplatesHelper)
    {
        // Rejecting a null helper here makes a bad construction fail at once, not with a
        // NullReferenceException inside an action.
        _emailTemplatesHelper = emailTemplatesHelper ?? throw new ArgumentNullException(nameof(emailTemplatesHelper));
    }

    /// <summary>
    /// Because of [ApiController], invalid model state is answered with a 400 before this action
    /// runs. [Authorize] on the class yields the 401.
    /// </summary>
    [HttpGet("{id}")]
    [EndpointSummary("Get email template data")]
    [EndpointDescription("Returns email template data for the specified project, including a list of all customer projects, all email notification templates for the current project, and the currently selected template based on the notification type. For ScheduledSummary type, also returns the list of project configurations.")]
    [ProducesResponseType(typeof(EmailTemplatesResponse), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    [ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType.ProjectId)]
    public ActionResult<EmailTemplatesResponse> GetEmailTemplates([AuthorizationMap(ParameterMap.ComplexObject)] GetEmailTemplatesRequest request)
    {
        // The project id and type come from the bound request and pass unchanged to the helper.
        EmailTemplatesResponse result = _emailTemplatesHelper.GetEmailTemplatesData(request.ProjectId, request.Type);
        return Ok(result);
    }

    [HttpPost("change-enabled-status")]
    [EndpointSummary("Change template enabled status")]
    [EndpointDescription("Toggles the enabled status of the specified email template within the given project.")]
    [ProducesResponseType(typeof(int), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    [AuditTypeFilter("Audit_Update_Email_Template_Action", "Audit_Update_Email_Template_Model_Error")]
    public async Task<ActionResult<int>> ChangeEnabledStatus([AuthorizationMap(ParameterMap.ComplexObject)][FromBody] EmailTemplatesChangeEnableRequest data)
    {
        // The helper's integer result is returned as is. This method produces only 200, so the
        // declared error codes arise outside it.
        int result = await _emailTemplatesHelper.ChangeEnabledStatus(data);
        return Ok(result);
    }

    [HttpPost("save-template")]
    [EndpointSummary("Save email template")]
    [EndpointDescription("Updates an existing email notification template identified by the provided ID. Validates that email addresses are properly formatted, and that subject and body are not empty. The Data field structure varies based on template type (MigrationSummary, ScheduledSummary, ItemFailed, ItemCompleted). Returns the template ID on success.")]
    [ProducesResponseType(typeof(int), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ProjectDataAccess)]
    [AuditTypeFilter("Audit_Update_Email_Template_Action", "Audit_Update_Email_Template_Model_Error")]
    public async Task<ActionResult<int>> SaveEmailTemplate([AuthorizationMap(ParameterMap.ComplexObject)][FromBody] EmailTemplateSaveRequest data)
    {
        // The request goes to the helper whole, so any checks on its fields sit there or in model
        // validation.
        int result = await _emailTemplatesHelper.SaveEmailTemplate(data);
        return Ok(result);
    }
}
