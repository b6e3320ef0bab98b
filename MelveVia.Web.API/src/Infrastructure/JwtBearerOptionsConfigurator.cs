/*
 * Post-configures the JWT bearer options named "Bearer" so that tokens from two sources are
 * accepted. Both valid issuers come from the web API and service API secret providers, which are
 * resolved as keyed services. The audience comes from the web API provider alone. Signing keys are
 * built on demand through a resolver instead of being fixed at startup.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Web.API.Infrastructure;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using System.Collections.Generic;

namespace MelveVia.Web.API.Infrastructure;

public class JwtBearerOptionsConfigurator : IPostConfigureOptions<JwtBearerOptions>
{
    private readonly IJwtSecretProvider _webApiSecretProvider;
    private readonly IJwtSecretProvider _serviceApiSecretProvider;

    public JwtBearerOptionsConfigurator(
        [FromKeyedServices(AppMetadataType.WebApi)] IJwtSecretProvider webApiSecretProvider,
        [FromKeyedServices(AppMetadataType.ServiceApi)] IJwtSecretProvider serviceApiSecretProvider)
    {
        _webApiSecretProvider = webApiSecretProvider ?? throw new System.ArgumentNullException(nameof(webApiSecretProvider));
        _serviceApiSecretProvider = serviceApiSecretProvider ?? throw new System.ArgumentNullException(nameof(serviceApiSecretProvider));
    }

    public void PostConfigure(string name, JwtBearerOptions options)
    {
        // PostConfigure runs for every named JwtBearerOptions instance; instances under other
        // names keep whatever their own configuration set.
        if (name == "Bearer")
        {
            // The resolver ignores all its arguments, kid included, and returns both keys for
            // every token, so a token signed by either provider's secret validates. Each call
            // builds new key objects from the providers' current values.
            options.TokenValidationParameters.IssuerSigningKeyResolver = ResolveSigningKey;
            options.TokenValidationParameters.ValidIssuers =
            [
                _webApiSecretProvider.GetIssuer(),
                _serviceApiSecretProvider.GetIssuer(),
            ];
            // Set from the web API provider only, so a token from the service API issuer must
            // still carry the web API audience.
            options.TokenValidationParameters.ValidAudience =
                _webApiSecretProvider.GetAudience();
        }
    }

    private IEnumerable<SecurityKey> GetSecurityTokenSigningKeys()
    {
        return
        [
            new SymmetricSecurityKey(_webApiSecretProvider.GetSecretKey())
            {
                // Each key is tagged with its own provider's id, so it can be matched to a token's
                // kid header.
                KeyId = _webApiSecretProvider.GetKeyId()
            },
            new SymmetricSecurityKey(_serviceApiSecretProvider.GetSecretKey())
            {
                KeyId = _serviceApiSecretProvider.GetKeyId()
            }
        ];
    }

    private IEnumerable<SecurityKey> ResolveSigningKey(
        string token,
        SecurityToken securityToken,
        string kid,
        TokenValidationParameters validationParameters)
    {
        return GetSecurityTokenSigningKeys();
    }
}
