/*
 * Turns the claims of an authenticated request into a user-info object and hands it to the
 * injected user-info provider before the rest of the pipeline runs. Requests authenticated with
 * the tenant API-key scheme pass straight through, as do unauthenticated ones. When a required
 * claim is missing, the request is refused with 401 unless the endpoint allows anonymous access.
 * The built object is also serialized into a "UserInfo" claim on the current identity, so later
 * code reading the principal sees the same data.
 */
using System.Net;
using System.Security.Claims;
using System.Text.Json;
using MelveVia.Grpc.Common.Models;
using MelveVia.Web.API.Utils;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using ObbeNo.Common;
using ObbeNo.Common.User;

namespace MelveVia.Web.API.Middleware
{
    public class PopulateUserInfoMiddleware
    {
        private readonly RequestDelegate _nextMiddleware;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly ILogger<PopulateUserInfoMiddleware> _logger;

        public PopulateUserInfoMiddleware(
            RequestDelegate nextMiddleware,
            IUserInfoProvider userInfoProvider,
            ILogger<PopulateUserInfoMiddleware> logger)
        {
            _nextMiddleware = nextMiddleware ?? throw new ArgumentNullException(nameof(nextMiddleware));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // The scheme comes from the authentication result stored on the context, so this check
            // depends on authentication having run earlier in the pipeline; API-key requests get
            // no user info from this middleware.
            var authScheme = GetAuthenticationScheme(context);
            if (authScheme == AppConstants.TenantApiKeyAuthenticationScheme)
            {
                await _nextMiddleware(context);
                return;
            }

            if (context.User.Identity is { IsAuthenticated: true })
            {
                _logger.LogTrace("Populating user info");
                // The login is the user name, which the claims transformation adds to the token
                // user (the name identifier is the user id).
                string? login = context.User.FindFirst("preferred_username")?.Value;
                string? userIdValue = context.User.FindFirst(ClaimTypes.Sid)?.Value;
                string? customerIdValue = context.User.FindFirst(ClaimTypes.GroupSid)?.Value;
                string? roleName = context.User.FindFirst(ClaimTypes.Role)?.Value;

                // All four claims are required, and any one of them missing makes the principal
                // unusable for building the user.
                if (login == null || userIdValue == null || customerIdValue == null || roleName == null)
                {
                    if (context.GetEndpoint()?.Metadata.GetMetadata<IAllowAnonymous>() != null)
                    {
                        _logger.LogDebug("Invalid user info, but endpoint allows anonymous access");
                        await _nextMiddleware(context);
                        return;
                    }

                    _logger.LogWarning("Invalid user info");
                    // The pipeline is cut short here because next is not called, so the client
                    // gets a 401 with no body.
                    context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                    return;
                }

                // A missing or non-GUID session claim is tolerated and recorded as Guid.Empty
                // rather than rejecting the request.
                if (!Guid.TryParse(context.User.FindFirst(ClaimTypes.PrimarySid)?.Value, out Guid userSessionId))
                {
                    userSessionId = Guid.Empty;
                    _logger.LogDebug("JWT token missing sessionId claim");
                }

                // Unlike the session id, these claims are parsed with the throwing constructor, so
                // a value that is present but not a GUID raises FormatException.
                Guid userId = new Guid(userIdValue);
                Guid customerId = new Guid(customerIdValue);

                // The role manager is resolved from the request's services rather than the
                // constructor, since the middleware instance outlives a single request; an unknown
                // role name leaves RoleId null below.
                var roleManager = context.RequestServices.GetRequiredService<RoleManager<IdentityRole<Guid>>>();
                var role = await roleManager.FindByNameAsync(roleName);

                var userContext = new UserContext
                {
                    CustomerId = customerId,
                    UserId = userId,
                    IpAddress = context.Connection.RemoteIpAddress?.ToString(),
                    UserAgent = context.Request.Headers[AppConstants.UserAgentHeader].ToString(),
                    SessionId = userSessionId
                };
                var userRole = UserRoleUtil.ParseRoleName(roleName);
                var userInfo = new ObbeNo.Common.User.UserInfo(login, userContext)
                {
                    RoleId = role?.Id,
                    UserRole = userRole
                };

                _userInfoProvider.SetCurrentUser(userInfo);

                // Add custom claims to ClaimsPrincipal so they're preserved when IUserInfoProvider is recreated
                if (context.User.Identity is ClaimsIdentity claimsIdentity)
                {
                    // Store the entire UserInfo as a JSON claim
                    claimsIdentity.AddClaim(new Claim("UserInfo", JsonSerializer.Serialize(userInfo)));
                }
            }

            await _nextMiddleware(context);
        }

        /// <summary>
        /// Returns null when authentication recorded no result or the result carries no ticket, for
        /// example on an anonymous request.
        /// </summary>
        private string? GetAuthenticationScheme(HttpContext context)
        {
            var authResultFeature = context.Features.Get<IAuthenticateResultFeature>();
            var authResult = authResultFeature?.AuthenticateResult;
            return authResult?.Ticket?.AuthenticationScheme;
        }
    }
}
