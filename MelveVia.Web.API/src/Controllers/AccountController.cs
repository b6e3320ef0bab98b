using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using MelveVia.Migrate.Common;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.Utils;
using ObbeNo.Common.User;

namespace MelveVia.Web.API.Controllers;

/// <summary>
/// Handles authentication, session management, and HTTP-only refresh token cookie lifecycle.
/// Access tokens are returned in the response body; refresh tokens are stored exclusively as HTTP-only cookies.
/// </summary>
[Route("api/[controller]")]
[ApiController]
public class AccountController : ControllerBase
{
    private readonly ILogger _logger;
    private readonly IAuthHelper _authHelper;
    private readonly IJwtUtils _jwtUtils;

    /// <summary>
    /// Initializes a new instance of the <see cref="AccountController"/> class.
    /// </summary>
    public AccountController(
        ILogger<AccountController> logger,
        IAuthHelper authHelper,
        IJwtUtils jwtUtils)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _authHelper = authHelper ?? throw new ArgumentNullException(nameof(authHelper));
        _jwtUtils = jwtUtils ?? throw new ArgumentNullException(nameof(jwtUtils));
    }

    /// <summary>
    /// Authenticates a user with email and password, issuing an access token in the response body and setting the refresh token as an HTTP-only cookie.
    /// </summary>
    [AllowAnonymous]
    [HttpPost("login")]
    [EnableRateLimiting("auth")]
    [EndpointSummary("User login")]
    [EndpointDescription("Authenticates user and returns access/refresh tokens.")]
    [ProducesResponseType(typeof(AuthResponse), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    public async Task<ActionResult<AuthResponse>> Login([FromBody] AuthRequest request)
    {
        // A null body is rejected before anything is logged or authenticated.
        ThrowIf.Argument.IsNull(request, nameof(request));

        _logger.LogDebug("Login attempt for user: {Email}", request.UserEmail);

        // An unknown remote address is passed on as an empty string rather than null.
        var ipAddress = HttpContext.Connection.RemoteIpAddress?.ToString() ?? string.Empty;
        var userAgent = Request.Headers.UserAgent.ToString();

        var response = await _authHelper.Authenticate(request.UserEmail, request.Password, ipAddress, userAgent);

        // When a password reset is required, no refresh cookie is set, so the user cannot silently
        // renew the session before changing the password; the body is still returned so the client
        // can see the flag.
        if (!response.PasswordResetRequired)
        {
            SetTokenCookie(response.RefreshToken, response.RefreshTokenExpiry);
        }

        return Ok(response);
    }

    /// <summary>
    /// Establishes a session by issuing a refresh token cookie for an already authenticated user.
    /// </summary>
    [Authorize]
    [HttpPost("establish-session")]
    [ApiExplorerSettings(IgnoreApi = true)]
    [EndpointSummary("Establish session")]
    [EndpointDescription("Creates a refresh token cookie for an already authenticated user. Requires a valid JWT access token.")]
    [ProducesResponseType(typeof(AuthResponse), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    public async Task<ActionResult<AuthResponse>> EstablishSession()
    {
        _logger.LogDebug("Establishing session");

        // User claims are available from the JWT token
        var response = await _authHelper.EstablishSession(User);

        SetTokenCookie(response.RefreshToken, response.RefreshTokenExpiry);

        return Ok(response);
    }

    /// <summary>
    /// Refreshes the access token using the refresh token from the HTTP-only cookie.
    /// </summary>
    [AllowAnonymous]
    [HttpPost("refresh-token")]
    [ApiExplorerSettings(IgnoreApi = true)]
    [EndpointSummary("Refresh token")]
    [EndpointDescription("Refreshes the access token using the refresh token from cookie.")]
    [ProducesResponseType(typeof(AuthResponse), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    public async Task<ActionResult<AuthResponse>> RefreshToken()
    {
        _logger.LogDebug("Refresh token requested");

        // The cookie name must match the one used in SetTokenCookie, ClearTokenCookie, RevokeToken
        // and CheckRefreshToken.
        var refreshToken = Request.Cookies["refreshToken"];

        if (string.IsNullOrEmpty(refreshToken))
        {
            _logger.LogWarning("Refresh token not provided in cookies");
            return Unauthorized(new ProblemDetails
            {
                Title = "Refresh token not found.",
                Status = StatusCodes.Status401Unauthorized
            });
        }

        try
        {
            var response = await _authHelper.RefreshToken(refreshToken);

            // Check if the helper returned an invalid response (no access token = invalid refresh token)
            if (string.IsNullOrWhiteSpace(response.AccessToken))
            {
                ClearTokenCookie();
                return Unauthorized(new ProblemDetails
                {
                    Title = "Invalid or expired refresh token.",
                    Status = StatusCodes.Status401Unauthorized
                });
            }

            // The cookie is rewritten with whatever refresh token the helper returned, so a
            // rotated token replaces the old one in the browser on every successful refresh.
            SetTokenCookie(response.RefreshToken, response.RefreshTokenExpiry);

            return Ok(response);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Refresh token failed");
            ClearTokenCookie();

            return Unauthorized(new ProblemDetails
            {
                Title = "Invalid or expired refresh token.",
                Status = StatusCodes.Status401Unauthorized
            });
        }
    }

    /// <summary>
    /// Issues a short-lived token that is only valid for authenticating the SignalR hub connection.
    /// </summary>
    [Authorize]
    [HttpPost("hub-token")]
    [ApiExplorerSettings(IgnoreApi = true)]
    [EndpointSummary("Issue SignalR hub token")]
    [EndpointDescription("Issues a short-lived token that is only valid for authenticating the SignalR hub connection. Requires a valid JWT access token.")]
    [ProducesResponseType(typeof(HubTokenResponse), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    public ActionResult<HubTokenResponse> HubToken()
    {
        // The [Authorize] attribute already verified the access token signature.
        // The claims are re-read from the validated principal.
        _logger.LogDebug("Hub token requested");

        var userIdClaim = User.FindFirst(CredentialClaimTypes.UserId)?.Value;
        var fingerprintClaim = User.FindFirst(CredentialClaimTypes.SessionId)?.Value;
        var tenantIdClaim = User.FindFirst(CredentialClaimTypes.CustomerId)?.Value;

        // All three claims must be present before a hub token is issued; a token missing any of
        // them gets 401 even though [Authorize] accepted its signature.
        if (string.IsNullOrEmpty(userIdClaim)
            || string.IsNullOrEmpty(fingerprintClaim)
            || string.IsNullOrEmpty(tenantIdClaim))
        {
            _logger.LogWarning("Hub token requested with incomplete JWT claims");
            return Unauthorized(new ProblemDetails
            {
                Title = "Invalid access token.",
                Status = StatusCodes.Status401Unauthorized
            });
        }

        // The full claim set of the caller is passed on, so the hub token carries the same user,
        // fingerprint and tenant claims that were checked above.
        var (token, expiresIn) = _jwtUtils.GenerateHubAccessToken(User.Claims);

        return Ok(new HubTokenResponse
        {
            AccessToken = token,
            ExpiresIn = expiresIn
        });
    }

    /// <summary>
    /// Revokes the refresh token and clears the HTTP-only cookie.
    /// </summary>
    [Authorize]
    [HttpPost("revoke-token")]
    [EndpointSummary("Revoke refresh token (Logout)")]
    [EndpointDescription("Revokes the refresh token and clears the cookie.")]
    [ProducesResponseType(typeof(object), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    public async Task<IActionResult> RevokeToken([FromBody] RevokeTokenRequest request)
    {
        _logger.LogDebug("Revoke token requested");

        // Token can come from body or from cookie
        var token = string.IsNullOrWhiteSpace(request?.Token)
            ? Request.Cookies["refreshToken"]
            : request.Token;

        if (string.IsNullOrWhiteSpace(token))
        {
            _logger.LogWarning("No refresh token provided for revocation");
            throw new BadRequestException("Refresh token is required.");
        }

        await _authHelper.RevokeToken(token);
        // The cookie is cleared only after revocation returns; if RevokeToken throws, the browser
        // keeps the cookie.
        ClearTokenCookie();

        return Ok(new { message = "Token revoked." });
    }

    /// <summary>
    /// Resets user password.
    /// </summary>
    [AllowAnonymous]
    [HttpPost("reset-password")]
    [EnableRateLimiting("auth")]
    [ApiExplorerSettings(IgnoreApi = true)]
    [EndpointSummary("Reset password")]
    [EndpointDescription("Resets user password.")]
    [ProducesResponseType(typeof(object), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    public async Task<IActionResult> ResetPassword([FromBody] ResetPasswordRequest request)
    {
        // A null body is rejected before the helper is called.
        ThrowIf.Argument.IsNull(request, nameof(request));

        _logger.LogInformation("Reset password request received");

        await _authHelper.ResetPassword(request.UserName, request.NewPassword, request.CurrentPassword);

        return Ok(new { message = "Password reset successfully." });
    }

    /// <summary>
    /// Checks if the current refresh token is valid.
    /// Returns false instead of throwing an exception if the token is invalid.
    /// </summary>
    [AllowAnonymous]
    [HttpPost("check-refresh-token")]
    [ApiExplorerSettings(IgnoreApi = true)]
    [EndpointSummary("Check refresh token validity")]
    [EndpointDescription("Checks if the current refresh token is valid.")]
    [ProducesResponseType(typeof(bool), 200)]
    public async Task<ActionResult<bool>> CheckRefreshToken()
    {
        // This endpoint never returns 401: a missing cookie, an invalid token or any exception all
        // yield 200 with false, so clients can probe the session without error handling.
        var refreshToken = Request.Cookies["refreshToken"];
        if (string.IsNullOrEmpty(refreshToken))
        {
            return Ok(false);
        }

        try
        {
            var isValid = await _authHelper.ValidateRefreshToken(refreshToken);
            return Ok(isValid);
        }
        catch
        {
            return Ok(false);
        }
    }

    private void SetTokenCookie(string refreshToken, DateTime expiry)
    {
        _logger.LogDebug("Setting refresh token cookie");

        var cookieOptions = new CookieOptions
        {
            HttpOnly = true,         // Prevents JS access
            Expires = expiry.ToUniversalTime(),
            Secure = true,           // Cookie only sent over HTTPS
            SameSite = SameSiteMode.Strict,
            Path = "/"               // Cookie available for all paths
        };

        Response.Cookies.Append("refreshToken", refreshToken, cookieOptions);
    }

    /// <summary>
    /// Clears the refresh token cookie.
    /// </summary>
    private void ClearTokenCookie()
    {
        _logger.LogDebug("Clearing refresh token cookie");

        var cookieOptions = new CookieOptions
        {
            HttpOnly = true,
            Secure = true,
            SameSite = SameSiteMode.Strict,
            Path = "/"
        };

        // Delete only removes the cookie if Path (and SameSite/Secure) match how SetTokenCookie
        // appended it, so these options must stay in step with that method; a mismatch leaves the
        // old refresh cookie in the browser.
        Response.Cookies.Delete("refreshToken", cookieOptions);
    }
}
