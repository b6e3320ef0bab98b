/*
 * Exposes two authenticated HTTP endpoints under api/DomainReplacement that pass domain
 * replacement CSV work to an injected IDomainReplacementHelper. The GET action returns parsed rows
 * for a configuration and relative path. The POST action accepts a form upload. The controller's
 * only state is the helper. Each action binds one request object, passes its fields through
 * unchanged, and wraps the helper's result in a 200 response. The class-level Authorize attribute
 * requires an authenticated caller, and each action adds a configuration-data-access check that
 * reads the bound request object as a whole.
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.BusyStates;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Exceptions;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ControllerHelpers.PermissionHelpers.PermissionHelpers.Abstracts.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Controllers;

[Route("api/[controller]")]
[ApiController]
[Authorize]
public class DomainReplacementController : ControllerBase
{
    private readonly IDomainReplacementHelper _domainReplacementHelper;

    public DomainReplacementController(
        IDomainReplacementHelper domainReplacementHelper
        )
    {
        // Failing here means a missing registration in the dependency container shows up when the
        // controller is built, not as a NullReferenceException inside an action.
        _domainReplacementHelper = domainReplacementHelper ?? throw new ArgumentNullException(nameof(domainReplacementHelper));
    }

    [HttpGet("get-rows")]
    [EndpointSummary("Get domain replacement rows")]
    [EndpointDescription("Parses a domain replacement CSV file and returns the list of domain mapping pairs. If the file is not found at the specified relative path, retrieves it from the configuration's stored files.")]
    [ProducesResponseType<List<MelveVia.Migrate.Common.NameValueStringPair>>(200)]
    [ProducesResponseType<ProblemDetails>(401)]
    [ProducesResponseType<ProblemDetails>(403)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    public ActionResult<List<MelveVia.Migrate.Common.NameValueStringPair>> GetRows(
        [FromQuery][AuthorizationMap(ParameterMap.ComplexObject)] GetRowsRequest request)
    {
        // No try/catch surrounds the call, so any exception the helper throws leaves the action
        // unhandled here and is left to the pipeline.
        var rows = _domainReplacementHelper.ParseCsvFile(request.ConfigurationId, request.RelativePath);

        return Ok(rows);
    }

    [HttpPost("upload")]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
    [EndpointSummary("Upload file")]
    [EndpointDescription("Uploads a domain replacement CSV file for the specified configuration. The file is parsed and the response includes the extracted domain mappings as name-value pairs, where each pair represents a source domain mapped to a destination domain.")]
    [ProducesResponseType<UploadDomainReplacementFileResponse>(200)]
    [ProducesResponseType<ProblemDetails>(400)]
    [ProducesResponseType<ProblemDetails>(401)]
    [ProducesResponseType<ProblemDetails>(403)]
    public async Task<IActionResult> UploadFile(
        [FromForm][AuthorizationMap(ParameterMap.ComplexObject)] UploadDomainReplacementFileRequest request
    )
    {
        // Because of [FromForm] binding, the client must send form data. The uploaded file, the
        // Accept value and the configuration id go to the helper as they are, and the awaited
        // result becomes the 200 body.
        var response = await _domainReplacementHelper.Upload(request.UploadedFile, request.Accept, request.ConfigurationId);

        return Ok(response);
    }
}
