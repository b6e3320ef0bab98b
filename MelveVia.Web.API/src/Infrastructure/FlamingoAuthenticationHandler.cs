/*
 * Authenticates requests that carry a bearer token in the Authorization header by validating it as
 * a symmetric-key JWT. The issuer comes from configuration, the audience from
 * FlamingoHost.GetPrimary() and the key from IFlamingoSigningKeyProvider. Configuration is checked
 * on every request before validation, so a missing host, issuer or key fails the request with a
 * logged error instead of throwing. A valid token must also carry a NameIdentifier claim to yield
 * a ticket under the scheme's name. Each failure path, including unexpected exceptions, ends as
 * AuthenticateResult.Fail instead of propagating.
 */
namespace MelveVia.Web.API.Infrastructure;

using MelveVia.Migrate.Common;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using System.Threading.Tasks;
using System;

public class FlamingoAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public const string SchemeName = "Flamingo";

    private readonly FlamingoJwtConfig _configuration;
    private readonly IFlamingoSigningKeyProvider _signingKeyProvider;
    private readonly ILogger<FlamingoAuthenticationHandler> _logger;

    /// <summary>
    /// A null options wrapper and a null Value are rejected alike, and the logger is built from the
    /// factory here.
    /// </summary>
    public FlamingoAuthenticationHandler(
        IOptions<FlamingoJwtConfig> jwtConfig,
        IFlamingoSigningKeyProvider signingKeyProvider,
        IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory loggerFactory,
        UrlEncoder encoder)
        : base(options, loggerFactory, encoder)
    {
        var config = jwtConfig?.Value;
        if (config is null)
        {
            throw new ArgumentNullException(nameof(jwtConfig));
        }

        _configuration = config;
        _signingKeyProvider = signingKeyProvider ?? throw new ArgumentNullException(nameof(signingKeyProvider));
        _logger = loggerFactory.CreateLogger<FlamingoAuthenticationHandler>();
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // A missing header, an unparsable value or any scheme other than Bearer fails at once
        // without touching configuration; the compare ignores case, so "bearer abc" passes.
        if (!AuthenticationHeaderValue.TryParse(Request.Headers.Authorization, out var authHeader) ||
            !authHeader.Scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase))
        {
            return Task.FromResult(AuthenticateResult.Fail("Invalid authorization header"));
        }

        // Parameter is null for a header of just "Bearer"; ValidateToken then throws
        // ArgumentNullException, and the last catch reports it as "Authentication error".
        var token = authHeader.Parameter;
        try
        {
            var apiAudience = FlamingoHost.GetPrimary();
            if (string.IsNullOrEmpty(apiAudience))
            {
                _logger.LogError("Flamingo Host is not configured.");
                return Task.FromResult(AuthenticateResult.Fail("Service not configured properly"));
            }

            var issuer = _configuration.ValidIssuer;
            var signingKey = _configuration.SigningKey;

            // Only emptiness of SigningKey is checked here; whether it is valid base64 shows up
            // only when the provider decodes it below.
            if (string.IsNullOrEmpty(issuer) || string.IsNullOrEmpty(signingKey))
            {
                _logger.LogError("JWT configuration (Issuer or SigningKey) is missing.");
                return Task.FromResult(AuthenticateResult.Fail("Configuration error"));
            }

            SymmetricSecurityKey securityKey;
            try
            {
                securityKey = _signingKeyProvider.GetKey();
            }
            catch (FormatException fx)
            {
                _logger.LogError(fx, "JWT configuration signing key is not a valid base64 string.");
                return Task.FromResult(AuthenticateResult.Fail("Configuration error"));
            }

            var tokenHandler = new JwtSecurityTokenHandler();
            // With a ten-minute skew, a token whose exp is 12:00 is still accepted until 12:10,
            // and one whose nbf is 12:00 is accepted from 11:50; the single host value is the only
            // valid audience.
            var validationParameters = new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidIssuer = _configuration.ValidIssuer,
                ValidateAudience = true,
                ValidAudiences = new[] { apiAudience },
                ValidateLifetime = true,
                ClockSkew = TimeSpan.FromMinutes(10),
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = securityKey
            };

            var principal = tokenHandler.ValidateToken(token, validationParameters, out SecurityToken validatedToken);
            // JwtSecurityTokenHandler maps inbound claim names by default, so a token's "sub"
            // claim normally arrives here as ClaimTypes.NameIdentifier.
            var userId = principal.FindFirst(ClaimTypes.NameIdentifier)?.Value;

            if (string.IsNullOrEmpty(userId))
            {
                _logger.LogWarning("Valid token, but no NameIdentifier claim found.");
                return Task.FromResult(AuthenticateResult.Fail("Invalid token claims"));
            }

            _logger.LogInformation("User '{UserId}' authenticated successfully.", userId);
            var ticket = new AuthenticationTicket(principal, Scheme.Name);
            return Task.FromResult(AuthenticateResult.Success(ticket));
        }
        catch (SecurityTokenExpiredException)
        {
            // The catches run most specific first: the four named exceptions derive from
            // SecurityTokenException, so they must come before that catch, which C# would
            // otherwise reject as unreachable.
            _logger.LogWarning("Authentication failed: Token has expired.");
            return Task.FromResult(AuthenticateResult.Fail("Token expired"));
        }
        catch (SecurityTokenInvalidSignatureException sx)
        {
            _logger.LogWarning(sx, "Authentication failed: Invalid token signature.");
            return Task.FromResult(AuthenticateResult.Fail("Invalid signature"));
        }
        catch (SecurityTokenInvalidIssuerException ix)
        {
            _logger.LogWarning(ix, "Authentication failed: Invalid token issuer.");
            return Task.FromResult(AuthenticateResult.Fail("Invalid issuer"));
        }
        catch (SecurityTokenInvalidAudienceException ax)
        {
            _logger.LogWarning(ax, "Authentication failed: Invalid token audience.");
            return Task.FromResult(AuthenticateResult.Fail("Invalid audience"));
        }
        catch (SecurityTokenException tx)
        {
            _logger.LogWarning(tx, "Authentication failed: Generic token error.");
            return Task.FromResult(AuthenticateResult.Fail("Invalid token"));
        }
        catch (Exception ex)
        {
            // Also reached by a null token, an InvalidOperationException from the key provider or
            // an exception from FlamingoHost.GetPrimary(), all reported with the same generic
            // reason.
            _logger.LogError(ex, "An unexpected error occurred during authentication.");
            return Task.FromResult(AuthenticateResult.Fail("Authentication error"));
        }
    }
}
