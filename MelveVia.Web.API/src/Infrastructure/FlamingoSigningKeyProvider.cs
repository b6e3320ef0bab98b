/*
 * Turns the configured base64 SigningKey into a SymmetricSecurityKey once, on the first GetKey
 * call, and returns that same instance to each later caller.
 */
namespace MelveVia.Web.API.Infrastructure;

using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using System;

public class FlamingoSigningKeyProvider : IFlamingoSigningKeyProvider
{
    private readonly Lazy<SymmetricSecurityKey> _signingKey;

    public FlamingoSigningKeyProvider(
        IOptions<FlamingoJwtConfig> jwtConfig)
    {
        ArgumentNullException.ThrowIfNull(jwtConfig, nameof(jwtConfig));

        // Lazy in its default thread-safe mode runs the factory at most once and caches a thrown
        // exception as well, so a bad key fails every later GetKey the same way without a retry.
        _signingKey = new Lazy<SymmetricSecurityKey>(
            () => CreateSigningKey(jwtConfig));
    }

    public SymmetricSecurityKey GetKey()
    {
        return _signingKey.Value;
    }

    private static SymmetricSecurityKey CreateSigningKey(
        IOptions<FlamingoJwtConfig> jwtConfig)
    {
        var signingKeyBase64 = jwtConfig.Value?.SigningKey;

        if (string.IsNullOrEmpty(signingKeyBase64))
        {
            throw new InvalidOperationException(
                "JWT configuration is incomplete. Missing signing key.");
        }

        // Throws FormatException on invalid base64, which the authentication handler catches and
        // reports as a configuration error.
        var keyBytes = Convert.FromBase64String(signingKeyBase64);

        return new SymmetricSecurityKey(keyBytes);
    }
}
