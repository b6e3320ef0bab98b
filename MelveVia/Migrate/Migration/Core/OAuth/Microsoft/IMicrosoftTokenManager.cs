/*
 * Token retrieval for Microsoft services. The Exchange Web Services method takes a service
 * configuration and a test-connection flag and can return null. The SharePoint and Graph methods
 * instead take a caller-supplied function that obtains a token, plus the parameters for it, and
 * leave when to call it to the implementation.
 */
using Newtonsoft.Json;
using System;
using System.Text.Json.Serialization;
using System.Web;

#nullable enable

namespace MelveVia.Migrate.Migration.Core.OAuth.Microsoft
{
    public interface IMicrosoftTokenManager
    {
        string? GetExchangeWebServicesAccessToken(AuthenticatedServiceConfiguration serviceConfig, bool isTestConnection = false);
        MicrosoftAccessTokenData GetSharePointAccessToken(Func<ObtainSharePointAccessTokenParameters, MicrosoftAccessTokenData> obtainAccessTokenFunc, ObtainSharePointAccessTokenParameters parameters);
        MicrosoftAccessTokenData GetGraphAccessTokenApplication(Func<ObtainGraphAccessTokenParametersApplication, MicrosoftAccessTokenData> obtainAccessTokenFunc, ObtainGraphAccessTokenParametersApplication parameters);
        /// <summary>
        /// The delegated variant's function yields a MicrosoftGraphToken, yet the method returns
        /// MicrosoftAccessTokenData, and it also needs the platform type.
        /// </summary>
        MicrosoftAccessTokenData GetGraphAccessTokenDelegated(Func<ObtainGraphAccessTokenParametersDelegated, MicrosoftGraphToken> obtainAccessTokenFunc, ObtainGraphAccessTokenParametersDelegated parameters, PlatformType platformType);
    }
}
