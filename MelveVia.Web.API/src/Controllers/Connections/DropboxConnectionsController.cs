using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Connections;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.Interfaces;

namespace MelveVia.Web.API.Controllers.Connections;

/// <summary>
/// Provides API endpoints for managing Dropbox platform connections, including connection creation, updating, and
/// OAuth2 integration.
/// </summary>
/// <remarks>The DropboxConnectionsController extends PlatformConnectionControllerBase to offer Dropbox-specific
/// connection management functionality, including OAuth2 authentication support. It exposes endpoints for generating
/// OAuth2 authorization links and saving OAuth2 tokens, as well as standard CRUD operations for connections. All
/// operations require appropriate authorization, and actions are audited according to configured filter types. This
/// controller is intended for internal use within the MelveVia Web API.</remarks>
public class DropboxConnectionsController : PlatformConnectionControllerBase<DropboxSettingsParams, ConnectionDetailsDropboxModel, DropboxConnectionSettingsDto>
{
    /// <summary>
    /// This helper does the OAuth link generation and token saving. The constructor rejects null,
    /// so the field is never null once construction succeeds.
    /// </summary>
    private readonly IDropboxConnectionHelper _dropboxConnectionHelper;

    public DropboxConnectionsController(
        IPlatformConnectionService<DropboxSettingsParams, ConnectionDetailsDropboxModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager,
        IMappingService mappingService,
        IAuditManager auditManager,
        IDropboxConnectionHelper dropboxConnectionHelper
    ) : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {
        _dropboxConnectionHelper = dropboxConnectionHelper ?? throw new ArgumentNullException(nameof(dropboxConnectionHelper));
    }

    /// <summary>
    /// Generates a Dropbox OAuth2 authorization link for the specified connection and returns the relevant response.
    /// </summary>
    /// <remarks>
    /// Sample response:
    /// {
    ///     "connectionKey": "CompanyA-3323232eieieieii",
    ///     "link": "https://www.dropbox.com/oauth2/authorize?client_id=xyz&amp;response_type=code&amp;code_challenge=abcd&amp;code_challenge_method=S256&amp;token_access_type=offline&amp;redirect_uri=https://hostname.example/api/dropbox/oauth_save"
    /// }
    /// </remarks>
    /// <param name="request">The request containing connection details and administrator email. The connection must exist; otherwise, an
    /// error is returned. The admin email identifies the user for whom the OAuth link is generated.</param>
    /// <returns>An <see cref="ActionResult{DropboxOAuthResponse}"/> containing the Dropbox OAuth2 link.</returns>
    [HttpPost("generate-oauth")]
    [ProducesResponseType(typeof(DropboxOAuthResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
    [EndpointSummary("Generate Dropbox OAuth2 authorization link")]
    [EndpointDescription("Generates a Dropbox OAuth2 authorization link for the specified connection and admin email. Stores PKCE data for the OAuth2 flow. Returns the Dropbox authorization URL as a string.")]
    [AuditTypeFilter("Audit_DropBox_OAuth2_Action", "Audit_DropBox_OAuth2_Error")]
    public ActionResult<DropboxOAuthResponse> OAuth2([FromBody] DropboxOAuthCreateRequest request)
    {
        // The helper builds the authorization link and keeps the PKCE data for the later save
        // call. This action only passes the result through.
        var result = _dropboxConnectionHelper.GenerateOAuth(request);
        return Ok(result);
    }

    /// <summary>
    /// Persists the Dropbox OAuth2 credentials for a platform connection.
    /// </summary>
    /// <remarks>The endpoint expects the OAuth2 authorization code and an encryption key generated. It
    /// retrieves the code verifier associated with the provided encryption key, validates it, and saves the OAuth2
    /// tokens to the connection. Requires an authenticated user.</remarks>
    /// <param name="request">The request containing the OAuth2 code and encryption key identifying the connection.</param>
    /// <returns>A result that indicates whether the OAuth2 tokens were saved successfully.</returns>
    /// <response code="200">The OAuth2 tokens were saved successfully.</response>
    /// <response code="400">The request failed validation (for example, unsupported encryption mode).</response>
    /// <response code="403">The current user is not allowed to change the connection.</response>
    /// <response code="404">The connection or the cached OAuth session was not found.</response>
    [HttpPost("oauth-save")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [EndpointSummary("Save a Dropbox OAuth2 data")]
    [EndpointDescription("Saves the Dropbox OAuth2 data by retrieving previously stored PKCE data from the cache using the provided key and associating it with the specified connection. Returns an error if the OAuth data is not found in the cache.")]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConnectionDataAccess)]
    [AuditTypeFilter("Audit_DropBox_Save_OAuth2_Action", "Audit_DropBox_Save_OAuth2_Error")]
    public ActionResult OAuthSave([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] DropboxOAuthSaveRequest request)
    {
        // The helper looks up the cached PKCE data by the request key and stores the tokens on the
        // connection. A missing cache entry or connection surfaces as the 404 listed above.
        _dropboxConnectionHelper.SaveOauth(request);
        return Ok();
    }

    /// <summary>
    /// An authorisation code is required unless SaveWithoutOAuth is set. The check runs before the
    /// base hook so a bad request is rejected first.
    /// </summary>
    protected override void OnBeforeCreate(CreatePlatformConnectionRequest<DropboxConnectionSettingsDto> request)
    {
        if (!request.Settings.SaveWithoutOAuth)
        {
            ValidateAuthorisationCodeRequired(request.Settings.AuthorisationCode);
        }

        base.OnBeforeCreate(request);
    }

    protected override void OnBeforeUpdate(UpdatePlatformConnectionRequest<DropboxConnectionSettingsDto> request)
    {
        // If the update sends no code, the one already stored may satisfy the rule. The blank
        // value is normalised to an empty string first.
        if (string.IsNullOrWhiteSpace(request.Settings.AuthorisationCode))
        {
            request.Settings.AuthorisationCode = string.Empty;
            if (!request.Settings.SaveWithoutOAuth)
            {
                // The connection is loaded only when a blank code must be checked against the
                // stored one. A non-blank code in the request skips this lookup entirely.
                var connection = PlatformConnectionService.Get(request.Id) ?? throw new NotFoundException($"Connection with ID {request.Id} not found");
                // This validates the stored code, not the request's. An update may omit the code
                // only if the connection already holds one, or if SaveWithoutOAuth is set.
                ValidateAuthorisationCodeRequired(connection.Settings.AuthorisationCode);
            }
        }

        base.OnBeforeUpdate(request);
    }

    /// <summary>
    /// Null, empty and whitespace-only codes all count as missing and produce a 400 BadRequest.
    /// </summary>
    private void ValidateAuthorisationCodeRequired(string? authorisationCode)
    {
        if (string.IsNullOrWhiteSpace(authorisationCode))
        {
            throw new BadRequestException("Save without OAuth validation enabled and no authorization code provided");
        }
    }
}
