using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using Microsoft.SharePoint.Client;

namespace MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;

/// <summary>
/// Provides access to Microsoft SharePoint, office 365 services.
/// </summary>
public interface IMicrosoftAuthenticationManager
{
    /// <summary>
    /// Gets SharePoint access token data.
    /// </summary>
    /// <param name="siteUrl">The site url.</param>
    /// <returns>Retrieved Microsoft Access Token data.</returns>
    MicrosoftAccessTokenData GetSharePointAccessToken(string siteUrl);

    /// <summary>
    ///  Gets SharePoint access token data.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="configuration">The configuration.</param>
    /// <returns>Retrieved Microsoft Access Token data.</returns>
    MicrosoftAccessTokenData GetSharePointAccessToken(ObtainSharePointAccessTokenParameters parameters,
        Configuration configuration);

    /// <summary>
    /// Gets the graph access token application.
    /// </summary>
    /// <returns>Retrieved Microsoft Access Token data.</returns>
    MicrosoftAccessTokenData GetGraphAccessTokenApplication();

    /// <summary>
    /// Gets the graph access token delegated.
    /// </summary>
    /// <returns>Retrieved Microsoft Access Token data.</returns>
    MicrosoftAccessTokenData GetGraphAccessTokenDelegated();

    /// <summary>
    /// Gets the azure AD app only authenticated certificate context.
    /// </summary>
    /// <param name="siteUrl">The site url.</param>
    /// <param name="environment">The environment.</param>
    /// <returns>Client context for authentication.</returns>
    ClientContext GetAzureADAppOnlyAuthenticatedCertificateContext(string siteUrl, AzureEnvironment environment = AzureEnvironment.Default);

    /// <summary>
    /// Gets the azure environment.
    /// </summary>
    AzureEnvironment AzureEnvironment { get; }
        
    /// <summary>
    /// Is site selected changed event handler. Used by Inspector to set IsOnline authentication based on site type selected.
    /// Only valid for SPO and ODB migrations
    /// </summary>
    bool IsSiteSelected { get; set; }

    /// <summary>
    /// Retrieves network credential based client context forming url with basic url parameters.
    /// </summary>
    /// <param name="siteUrl">The site url.</param>
    /// <returns>Client context for authentication.</returns>
    ClientContext GetNetworkCredentialAuthenticatedContext(string siteUrl);
}
