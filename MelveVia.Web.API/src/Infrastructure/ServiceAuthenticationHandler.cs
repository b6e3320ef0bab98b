/*
 * Authenticates service-to-service requests by checking a bearer JWT signed with a shared
 * symmetric secret. The secret and its key id come from a keyed secret provider. When validation
 * fails for a signing-key reason, a cooldown shared by all handler instances allows at most one
 * cache invalidation per window, and the token is then checked once more. Token, signature and
 * lifetime failures become authentication failures rather than exceptions, and every outcome is
 * logged.
 */
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Encodings.Web;
using MelveVia.Migrate.Common;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace MelveVia.Web.API.Infrastructure
{
    public class ServiceAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string SchemeName = Common.WebConstants.SERVICE_AUTH_SCHEME;

        /// <summary>
        /// Static, so the lock and the timestamp are shared by every handler instance in the
        /// process, not held per request.
        /// </summary>
        private static readonly object ReloadGate = new();
        /// <summary>
        /// Starting at MinValue means the first reload request always passes the cooldown test.
        /// </summary>
        private static DateTime LastReloadUtc = DateTime.MinValue;
        private readonly IJwtSecretProvider _jwtSecretProvider;
        private readonly ServiceAuthConfig _config;
        private readonly ILogger<ServiceAuthenticationHandler> _logger;

        public ServiceAuthenticationHandler(
            [FromKeyedServices(AppMetadataType.ServiceSecret)] IJwtSecretProvider jwtSecretProvider,
            IOptions<ServiceAuthConfig> serviceAuthConfig,
            IOptionsMonitor<AuthenticationSchemeOptions> options,
            ILoggerFactory loggerFactory,
            UrlEncoder encoder)
            : base(options, loggerFactory, encoder)
        {
            // The provider is resolved under the service-secret key, so it is a different instance
            // from any unkeyed secret provider.
            _jwtSecretProvider = jwtSecretProvider ?? throw new ArgumentNullException(nameof(jwtSecretProvider));

            var config = serviceAuthConfig?.Value;
            if (config == null) throw new ArgumentNullException(nameof(serviceAuthConfig));
            _config = config;

            _logger = loggerFactory.CreateLogger<ServiceAuthenticationHandler>();
        }

        /// <summary>
        /// A header that is missing, cannot be parsed, or uses a scheme other than Bearer (matched
        /// case-insensitively) fails at once without touching the secret provider.
        /// </summary>
        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            if (!AuthenticationHeaderValue.TryParse(Request.Headers.Authorization, out var authHeader) ||
                !authHeader.Scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase))
            {
                return Task.FromResult(AuthenticateResult.Fail("Invalid or missing Authorization header"));
            }

            var token = authHeader.Parameter;

            try
            {
                ClaimsPrincipal principal;

                // The exception filter on this inner catch runs the reload check before the stack
                // unwinds, so a retry happens only if the failure is key-related and the cooldown
                // allows an invalidation; otherwise the exception passes to the outer handlers.
                try
                {
                    principal = ValidateToken(token);
                }
                catch (SecurityTokenException ex) when (IsMissingSigningKeyException(ex) && TryReloadSecretWithCooldown())
                {
                    _logger.LogWarning("Signing key missing during validation. Retrying once after cooldown-gated cache reload.");
                    // If this second attempt also throws, the outer catch blocks classify it, so
                    // each request validates at most twice.
                    principal = ValidateToken(token);
                }

                // The subject claim is only logged; a token without one still succeeds.
                var userId = principal.FindFirst("sub")?.Value;
                if (!string.IsNullOrEmpty(userId))
                {
                    _logger.LogTrace("Successfully validated token for: {UserId}", userId);
                }

                var ticket = new AuthenticationTicket(principal, Scheme.Name);
                return Task.FromResult(AuthenticateResult.Success(ticket));
            }
            catch (SecurityTokenExpiredException)
            {
                // This catch precedes the general token catch because an expired-token exception
                // is also a SecurityTokenException and would otherwise be reported as "Invalid
                // token".
                _logger.LogWarning("Token validation failed: Token has expired");
                return Task.FromResult(AuthenticateResult.Fail("Token has expired"));
            }
            catch (SecurityTokenException ex)
            {
                _logger.LogWarning(ex, "Token validation failed");
                return Task.FromResult(AuthenticateResult.Fail("Invalid token"));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unexpected error during token validation");
                return Task.FromResult(AuthenticateResult.Fail("An error occurred processing the token"));
            }

        }

        /// <summary>
        /// Builds validation settings on every call, so a secret replaced after Invalidate takes
        /// effect on the next validation.
        /// </summary>
        private ClaimsPrincipal ValidateToken(string token)
        {
            var secretKey = _jwtSecretProvider.GetSecretKey();
            if (secretKey is null)
            {
                _logger.LogError("JWT secret key is not configured");
                // Thrown as a SecurityTokenException, so the caller reports "Invalid token"; it is
                // not one of the two signing-key types, so it never triggers a reload and retry.
                throw new SecurityTokenException("JWT secret key is not configured");
            }

            // Only signature and lifetime are checked; issuer and audience are not. With zero
            // clock skew, a token whose expiry is even one second in the past is rejected.
            var validationParameters = new TokenValidationParameters
            {
                ValidateLifetime = true,
                ValidateIssuerSigningKey = true,
                ValidateAudience = false,
                ValidateIssuer = false,
                IssuerSigningKey = new SymmetricSecurityKey(secretKey) { KeyId = _jwtSecretProvider.GetKeyId() },
                ClockSkew = TimeSpan.Zero
            };

            var tokenHandler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();

            return tokenHandler.ValidateToken(token, validationParameters, out _);
        }

        /// <summary>
        /// Treats both an unknown key and a bad signature as a possibly stale secret, for example
        /// after the shared secret has been rotated.
        /// </summary>
        private static bool IsMissingSigningKeyException(SecurityTokenException ex)
        {
            return ex is SecurityTokenSignatureKeyNotFoundException ||
                   ex is SecurityTokenInvalidSignatureException;
        }

        /// <summary>
        /// Example: with SecretReloadCooldownSeconds at 30 and a reload at t=0s, a request at t=10s
        /// gets false and no retry, while a request at t=31s updates the timestamp and invalidates
        /// the cache.
        /// </summary>
        private bool TryReloadSecretWithCooldown()
        {
            lock (ReloadGate)
            {
                var utcNow = DateTime.UtcNow;
                if (utcNow - LastReloadUtc < TimeSpan.FromSeconds(_config.SecretReloadCooldownSeconds))
                {
                    return false;
                }

                // The timestamp is set inside the lock, so among concurrent failing requests only
                // one wins the window.
                LastReloadUtc = utcNow;
            }

            // Invalidation happens outside the lock and only drops the cached secret; the retried
            // ValidateToken fetches the new value.
            _jwtSecretProvider.Invalidate();
            return true;
        }
    }
}
