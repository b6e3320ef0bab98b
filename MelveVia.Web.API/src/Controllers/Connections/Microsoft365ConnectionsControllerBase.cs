/*
 * Serves the Microsoft 365 side of platform connections. It starts Azure AD application creation,
 * stores delegated client credentials, runs the device-code token flow, and handles a delegated
 * OAuth2 sign-in whose anonymous callback finishes the token exchange. The OAuth2 action packs the
 * connection, current user and redirect base into a state model, protects it with
 * `_stateProtector`, and hands it to the sign-in link. CallBack unprotects that state, builds the
 * same redirect URI again for the code exchange, and pushes a completion event to the browser
 * before it renders a small HTML page. The create and update hooks check a supplied PFX
 * certificate path and save the uploaded certificate file afterwards.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Common.User;
using ObbeNo.Domain.AzureActiveDirectory;
using ObbeNo.Domain.AzureActiveDirectory.Models;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.Exceptions;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Connections;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Extensions;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.Models;
using System.Security.Cryptography;
using System.Text.Json;

namespace MelveVia.Web.API.Controllers.Connections;

// Inside the namespace, so that ActionResult is MVC's rather than the gRPC models' one.
using Microsoft.AspNetCore.Mvc;

/// <summary>
/// Concrete controllers choose the settings parameter, connection details and DTO types. The
/// details type must derive from ConnectionDetailsOfficeModel so that the
/// MicrosoftGraphPfxCertificatePath property named in the hooks below exists.
/// </summary>
public abstract class Microsoft365ConnectionsControllerBase<
    TMicrosoft365SettingsParams,
    TConnectionDetailsMicrosoft365,
    TMicrosoft365SettingsDto>
    : PlatformConnectionControllerBase<TMicrosoft365SettingsParams, TConnectionDetailsMicrosoft365, TMicrosoft365SettingsDto>
    where TMicrosoft365SettingsParams : IMicrosoft365SettingsParams, new()
    where TConnectionDetailsMicrosoft365 : ConnectionDetailsOfficeModel
    where TMicrosoft365SettingsDto : IMicrosoft365SettingsDto, new()
{
    private readonly IAzureAdService _azureAdService;
    private readonly IWebEventsToBrowser _webEventsToBrowser;
    private readonly IUserInfoProvider _userInfoProvider;
    /// <summary>
    /// The purpose string is the state model's type name. Only payloads protected under that same
    /// purpose can be unprotected, so OAuth2 and CallBack must both use this one protector.
    /// </summary>
    private readonly IDataProtector _stateProtector;

    protected Microsoft365ConnectionsControllerBase(
        IPlatformConnectionService<TMicrosoft365SettingsParams, TConnectionDetailsMicrosoft365> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager,
        IMappingService mappingService,
        IAuditManager auditManager,
        IAzureAdService azureAdService,
        IWebEventsToBrowser webEventsToBrowser,
        IUserInfoProvider userInfoProvider,
        IDataProtectionProvider dataProtectionProvider) : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {
        _azureAdService = azureAdService ?? throw new ArgumentNullException(nameof(azureAdService));
        _webEventsToBrowser = webEventsToBrowser ?? throw new ArgumentNullException(nameof(webEventsToBrowser));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        // The null-conditional call lets a null provider fall through to the `??`, so it raises
        // ArgumentNullException rather than a NullReferenceException.
        _stateProtector = dataProtectionProvider?.CreateProtector(nameof(MicrosoftAdDelegatedOAuth2StateModel)) ?? throw new ArgumentNullException(nameof(dataProtectionProvider));
    }

    /// <summary>
    /// Creates a new Azure Active Directory application for the specified platform connection.
    /// </summary>
    /// <param name="request">A request containing the data to create a new Azure Active Directory application based on a connection.</param>
    /// <returns>The id of the started powershell function</returns>
    [HttpPost("create-ad-app")]
    [EndpointSummary("Create a new Azure AD application")]
    [EndpointDescription("Creates a new Azure Active Directory application for the specified platform connection. Returns the ID of the started powershell function.")]
    [ProducesResponseType(typeof(PowerShellReturnOutput), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [AuditTypeFilter("Audit_Create_Azure_AD_Application_Action", "Audit_Run_Powershell_Script_Error")]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConnectionDataAccess)]
    public ActionResult<PowerShellReturnOutput> CreateAzureAdApplication([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] CreateAzureAdApplicationRequest request)
    {
        // The connection id, environment, Graph token and domain are passed on unchanged, and the
        // returned function id becomes the 200 body.
        var powerShellFunctionId = _azureAdService.CreateAzureAdApplication(request.PlatformConnectionId, request.AzureEnvironment, request.GraphToken, request.Domain);
        return Ok(powerShellFunctionId);
    }

    /// <summary>
    /// Creates a new Azure Active Directory delegated application for the specified platform connection.
    /// </summary>
    /// <param name="request">A request containing the data to create a new Azure Active Directory delegated application based on a connection.</param>
    /// <returns>The id of the started powershell function</returns>
    [HttpPost("create-ad-delegated-app")]
    [EndpointSummary("Create a new Azure AD delegated application")]
    [EndpointDescription("Creates a new Azure Active Directory delegated application for the specified platform connection. Returns the ID of the started powershell function")]
    [ProducesResponseType(typeof(DelegatedADPowerShellReturnOutput), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [AuditTypeFilter("Audit_Create_Azure_AD_Application_Delegated_Action", "Audit_Run_Powershell_Script_Error")]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConnectionDataAccess)]
    public ActionResult<DelegatedADPowerShellReturnOutput> CreateAzureAdDelegatedApplication([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] CreateAzureAdDelegatedApplicationRequest request)
    {
        try
        {
            // This runs first, so a malformed redirect base fails with BadRequestException before
            // any application is created. A blank value falls back to the current request's host.
            var redirectBase = ResolveRedirectBase(request.RedirectBase);
            var powerShellFunctionId = _azureAdService.CreateAzureAdDelegatedApplication(request.PlatformConnectionId, request.AzureEnvironment, redirectBase);
            return Ok(powerShellFunctionId);
        }
        catch (UnsupportedConnectionTypeException)
        {
            // An UnsupportedConnectionTypeException from the service is turned into
            // ConflictException, which matches the declared 409. Any other exception propagates
            // unchanged.
            throw new ConflictException("Microsoft Graph client ID already assigned for different connection");
        }
    }

    /// <summary>
    /// Persists the Microsoft Graph (delegated) app id and secret on an existing Office 365 connection so that the
    /// OAuth2 callback can complete the token exchange and populate the delegated refresh token server-side.
    /// </summary>
    /// <param name="request">The connection id with the Microsoft Graph app id and secret to write back.</param>
    /// <returns>200 on success.</returns>
    [HttpPost("update-delegated-credentials")]
    [EndpointSummary("Persist the delegated application client id and secret")]
    [EndpointDescription("Stores the delegated Azure AD application client id and secret on the connection so the OAuth2 callback can complete the token exchange.")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [AuditTypeFilter("Audit_Update_Connection_Action", "Audit_Update_Connection_Error")]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConnectionDataAccess)]
    public ActionResult UpdateDelegatedCredentials([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] UpdateDelegatedCredentialsRequest request)
    {
        // Nothing is checked here. The values go straight to the service, and the action answers
        // 200 with no body once the call returns.
        _azureAdService.UpdateDelegatedCredentials(request.PlatformConnectionId, request.ClientId, request.ClientSecret);
        return Ok();
    }

    /// <summary>
    /// Generates a Microsoft Graph token for the specified connection.
    /// </summary>
    /// <param name="isImport"></param>
    /// <param name="azureEnvironment"></param>
    /// <param name="deviceCode"></param>
    /// <param name="connectionId"></param>
    /// <returns></returns>
    [HttpGet("generate-graph-token/{connectionId}")]
    [EndpointSummary("Generate Microsoft Graph token using device flow")]
    [EndpointDescription("Generates a Microsoft Graph token for the specified connection using device flow. Returns the token as a string.")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 202)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [AuditTypeFilter("Audit_Generate_Graph_Token_Action", "Audit_Generate_Graph_Token_Error")]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConnectionDataAccess)]
    public ActionResult<string> GenerateGraphTokenFromDeviceFlowForConnections([FromQuery] bool isImport, [FromQuery] AzureEnvironment azureEnvironment, [FromQuery] string deviceCode, [AuthorizationMap(ParameterMap.ConnectionId)] int connectionId)
    {
        // The string converts implicitly to ActionResult<string>, so a returned token becomes a
        // 200 response. The isImport flag is only forwarded.
        return _azureAdService.GenerateGraphTokenFromDeviceFlow(connectionId, azureEnvironment, deviceCode, isImport);
    }

    /// <summary>
    /// Generates a user code and device token for Microsoft Graph device flow.
    /// </summary>
    /// <param name="azureEnvironment"></param>
    /// <returns></returns>
    [HttpGet("generate-user-code-and-device-token")]
    [EndpointSummary("Generate user code and device token for Microsoft Graph device flow")]
    [EndpointDescription("Generates a user code and device token for Microsoft Graph device flow authentication. Returns the response object.")]
    [ProducesResponseType(typeof(GetUserCodeAndDeviceTokenResponse), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    public ActionResult<GetUserCodeAndDeviceTokenResponse> GetUserCodeAndDeviceToken([FromQuery] AzureEnvironment azureEnvironment)
    {
        // Nothing here is bound to a connection, so this action carries no connection-access
        // filter. Only the Azure environment goes to the service.
        var deviceTokenResponse = _azureAdService.GenerateUserCodeAndDeviceToken(azureEnvironment);

        return Ok(deviceTokenResponse);
    }

    /// <summary>
    /// Generates an OAuth2 link for delegated Microsoft Graph access.
    /// </summary>
    /// <param name="microsoftGraphClientIdDelegated"></param>
    /// <param name="connectionId"></param>
    /// <param name="redirectBase">Optional absolute base URL (scheme + host[:port]) where the OAuth callback will be served. Defaults to the current request host.</param>
    /// <returns></returns>
    [HttpGet("oauth2/{connectionId}")]
    [EndpointSummary("Generate OAuth2 link for delegated Microsoft Graph access")]
    [EndpointDescription("Generates an OAuth2 link for delegated Microsoft Graph access for the specified connection. Returns the link as a string.")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConnectionDataAccess)]
    public ActionResult<string> OAuth2([AuthorizationMap(ParameterMap.ConnectionId)] int connectionId, [FromQuery] string microsoftGraphClientIdDelegated, [FromQuery] string redirectBase = null)
    {
        // CallBack allows anonymous access, so everything it needs later (connection, user,
        // redirect base) has to travel inside this state.
        var oauthStateModel = new MicrosoftAdDelegatedOAuth2StateModel
        {
            ConnectionId = connectionId
        };

        // When the verification header is absent, VerificationToken stays unset. When the header
        // is present but its first value is null, the action throws instead of carrying an empty
        // token.
        if (Request.Headers.TryGetValue(SignalRHub.RequestVerificationTokenHeader, out var tokenValue))
        {
            oauthStateModel.VerificationToken =
                (tokenValue.FirstOrDefault()) ?? throw new ArgumentNullException("AntiForgeryToken");
        }

        // The user is read now, while the request is authenticated. CallBack's completion event is
        // addressed with this id.
        oauthStateModel.UserId = _userInfoProvider.CurrentUser.UserId;
        // The resolved base is stored in the state, so CallBack can rebuild exactly the redirect
        // URI sent here. The code exchange needs an identical redirect URI.
        oauthStateModel.RedirectBase = ResolveRedirectBase(redirectBase);

        var authLink = oauthStateModel.RedirectBase + Url.Action(nameof(CallBack))!;
        // The state is protected, so that the anonymous callback takes only a connection and user
        // that this action named.
        var authorizationCodeUri = _azureAdService.GenerateOAuth2Link(connectionId, microsoftGraphClientIdDelegated, authLink, _stateProtector.Protect(JsonSerializer.Serialize(oauthStateModel)));

        // The body is whatever link the service built from the client id, callback URL and
        // protected state.
        return Ok(authorizationCodeUri);
    }

    /// <summary>
    /// Reduces a caller-supplied base to scheme and authority only, dropping any path, query or
    /// fragment. A blank value yields the current request's scheme and host.
    /// </summary>
    private string ResolveRedirectBase(string? redirectBase)
    {
        if (string.IsNullOrWhiteSpace(redirectBase))
        {
            return $"{Request.Scheme}://{Request.Host.ToUriComponent()}";
        }

        if (!Uri.TryCreate(redirectBase, UriKind.Absolute, out var parsed) ||
            (parsed.Scheme != Uri.UriSchemeHttps && parsed.Scheme != Uri.UriSchemeHttp))
        {
            throw new BadRequestException("Invalid redirectBase. Must be an absolute http(s) URL.");
        }

        return $"{parsed.Scheme}://{parsed.Authority}";
    }

    /// <summary>
    /// OAuth2 callback endpoint for Microsoft Graph delegated access.
    /// </summary>
    /// <param name="code">授权代码</param>
    /// <param name="state">授权状态</param>
    /// <param name="sessionState">会话状态</param>
    /// <param name="error">错误码</param>
    /// <param name="errorDescription">错误描述</param>
    /// <param name="errorUri">错误链接</param>
    /// <returns></returns>
    [HttpGet("callback")]
    [EndpointSummary("OAuth2 callback endpoint for Microsoft Graph delegated access")]
    [EndpointDescription("Handles the OAuth2 callback for Microsoft Graph delegated access. Returns 409 if there is an error in the callback.")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [AllowAnonymous]
    public async Task<ActionResult> CallBack(string code, string state, [FromQuery(Name = "session_state")] string sessionState, string error, [FromQuery(Name = "error_description")] string errorDescription, [FromQuery(Name = "error_uri")] string errorUri)
    {
        // Caption stays empty on every failure path. Only the success path sets it, so failure
        // pages show just the message.
        var caption = string.Empty;
        var message = string.Empty;

        MicrosoftAdDelegatedOAuth2StateModel? oauthStateModel = null;
        // An empty or missing state leaves the model null and goes straight to the invalid-link
        // page.
        if (!string.IsNullOrEmpty(state))
        {
            // The outer deserialize undoes the JSON string quoting around the protected payload.
            // JSON errors and failed unprotection are swallowed, which leaves the model null,
            // while any other exception propagates.
            try
            {
                // The link carries the protected state as the JSON string it was given.
                oauthStateModel = JsonSerializer.Deserialize<MicrosoftAdDelegatedOAuth2StateModel>(_stateProtector.Unprotect(JsonSerializer.Deserialize<string>(state) ?? string.Empty));
            }
            catch (Exception ex) when (ex is JsonException or CryptographicException)
            {
                // Invalid or tampered state — treat as a missing state and fail the callback.
            }
        }

        // Without a readable state there is no user or connection to address, so no completion
        // event is sent on this path, only the page.
        if (oauthStateModel is null)
        {
            return RenderOfficeVerificationResult(caption, "Missing state parameter. The sign-in link is invalid or has expired.");
        }

        // The event starts as a failure. Only the path after a successful exchange sets Success to
        // true.
        var completedEvent = new OfficeDelegatedOAuth2CompletedEvent
        {
            UserId = oauthStateModel.UserId,
            ConnectionId = oauthStateModel.ConnectionId,
            Success = false,
        };

        // An error returned by the provider wins over any code. The description is shown when
        // present, otherwise the raw error value, and the same text goes into the event.
        if (!string.IsNullOrEmpty(error))
        {
            var displayedMessage = !string.IsNullOrWhiteSpace(errorDescription) ? errorDescription : error;
            completedEvent.ErrorMessage = displayedMessage;
            message = "Microsoft Graph delegated access validation failed." + displayedMessage;
            await _webEventsToBrowser.OnOfficeDelegatedOAuth2Completed(completedEvent);
            return RenderOfficeVerificationResult(caption, message);
        }

        // This covers a callback that has neither an error nor a code, so there is nothing to
        // exchange.
        if (string.IsNullOrEmpty(code))
        {
            completedEvent.ErrorMessage = "Missing authorization code from Azure AD. Please try the sign-in process again.";
            message = "Microsoft Graph delegated access validation failed. Missing authorization code from Azure AD. Please try the sign-in process again.";
            await _webEventsToBrowser.OnOfficeDelegatedOAuth2Completed(completedEvent);
            return RenderOfficeVerificationResult(caption, message);
        }

        var platformConnectionId = oauthStateModel.ConnectionId;
        // Uses the base stored by OAuth2 so the exchange's redirect URI matches the one in the
        // sign-in link. When the state holds no base, it falls back to the current request host.
        var serverRedirectBase = !string.IsNullOrWhiteSpace(oauthStateModel.RedirectBase)
            ? oauthStateModel.RedirectBase
            : ResolveRedirectBase(null);
        var redirectUri = serverRedirectBase + Url.Action(nameof(CallBack))!;

        try
        {
            // Any exception is caught here, so a failed exchange always produces an event and a
            // page rather than an error response.
            await _azureAdService.FetchAndUploadAuthCode(code, platformConnectionId, redirectUri);
        }
        catch (Exception exception)
        {
            // Only AzureAdException text reaches the event and the page. Every other exception is
            // reported as "Unknown error".
            var displayedMessage = exception is AzureAdException ? exception.Message : "Unknown error";
            completedEvent.ErrorMessage = displayedMessage;
            message = "Microsoft Graph delegated access validation failed." + displayedMessage;
            await _webEventsToBrowser.OnOfficeDelegatedOAuth2Completed(completedEvent);
            return RenderOfficeVerificationResult(caption, message);
        }

        completedEvent.Success = true;
        caption = "Microsoft Graph delegated access validation completed successfully.";
        message = "Please close the window.";
        // Every path that had a valid state sends exactly one completion event, and it does so
        // before rendering.
        await _webEventsToBrowser.OnOfficeDelegatedOAuth2Completed(completedEvent);

        return RenderOfficeVerificationResult(caption, message);
    }

    /// <summary>
    /// Both caption and message are HTML-encoded, so provider-supplied error text shows up as
    /// literal text. The doubled braces are escapes for literal CSS braces inside the interpolated
    /// string.
    /// </summary>
    private ContentResult RenderOfficeVerificationResult(string caption, string message) =>
        Content($@"
                    <!DOCTYPE html>
                    <html lang=""en"">
                    <head>
                        <meta charset=""UTF-8"">
                        <title>Office Migration</title>
                        <style>
                            body {{
                                margin: 20px;
                                font-family: Arial,serif;
                                font-size: 16px;
                                font-weight: 400;
                                line-height: 1.4;
                                color: #212529;
                            }}
                            #content {{
                                height => 100%;
                                display: flex;
                                flex-direction: column;
                                justify-content: center;
                                align-items: center;
                            }}
                        </style>
                    </head>
                    <body>
                        <div id=""content"">
                            <h1>{System.Net.WebUtility.HtmlEncode(caption)}</h1>
                            <hr width=""70%"">
                            <p>{System.Net.WebUtility.HtmlEncode(message)}</p>
                        </div>
                    </body>
                    </html>", "text/html");

    protected override void OnAfterCreate(CreatePlatformConnectionRequest<TMicrosoft365SettingsDto> request, PlatformConnectionUnencryptedEntry<TConnectionDetailsMicrosoft365> connectionEntry)
    {
        // After a connection is created, the uploaded file referenced by the certificate path
        // property is saved for the new entry.
        SaveUploadedFileFromPropertyInfo(connectionEntry, nameof(ConnectionDetailsOfficeModel.MicrosoftGraphPfxCertificatePath));
    }

    protected override void OnAfterUpdate(UpdatePlatformConnectionRequest<TMicrosoft365SettingsDto> request, PlatformConnectionUnencryptedEntry<TConnectionDetailsMicrosoft365> connectionEntry)
    {
        // Mirrors OnAfterCreate, so a certificate uploaded during an update is saved the same way.
        SaveUploadedFileFromPropertyInfo(connectionEntry, nameof(ConnectionDetailsOfficeModel.MicrosoftGraphPfxCertificatePath));
    }

    protected override void OnBeforeCreate(CreatePlatformConnectionRequest<TMicrosoft365SettingsDto> request)
    {
        // A blank certificate path skips validation, since a certificate is optional at creation.
        // The base hook runs in both cases.
        if (!string.IsNullOrWhiteSpace(request.Settings.PfxCertificatePath))
        {
            ValidateIfFilePathExists(request.Settings.PfxCertificatePath);
        }

        base.OnBeforeCreate(request);
    }

    protected override void OnBeforeUpdate(UpdatePlatformConnectionRequest<TMicrosoft365SettingsDto> request)
    {
        // The stored connection is loaded first so that an unknown id fails with NotFoundException
        // before any path checks or base validation.
        var persistedConnection = PlatformConnectionService.Get(request.Id);
        if (persistedConnection is null)
        {
            throw new NotFoundException($"Connection with id {request.Id} not found in application");
        }

        if (!string.IsNullOrWhiteSpace(request.Settings.PfxCertificatePath))
        {
            // A path equal to the stored one is not checked again. Only a new, non-blank path has
            // to exist.
            if (persistedConnection.Settings.MicrosoftGraphPfxCertificatePath != request.Settings.PfxCertificatePath)
            {
                ValidateIfFilePathExists(request.Settings.PfxCertificatePath);
            }
        }

        // The base update checks run only after the connection was found and any changed path was
        // validated.
        base.OnBeforeUpdate(request);
    }
}
