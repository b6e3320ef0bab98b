using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using Microsoft.SharePoint.Client;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

/// <summary>
/// Supplies tokens and CSOM contexts for SharePoint and Graph.
/// </summary>
public interface IMicrosoftAuthenticationManager
{
    MicrosoftAccessTokenData GetSharePointAccessToken(string siteUrl);
    /// <summary>
    /// Gets its token from the given parameters and configuration rather than a site url alone.
    /// </summary>
    MicrosoftAccessTokenData GetSharePointAccessToken(ObtainSharePointAccessTokenParameters parameters, Configuration configuration);
    
    /// <summary>
    /// Api endpoints don't support user tokens for authentication. 
    /// It only supports apps/processes without users in tenant, hence Azure app only authentication
    /// </summary>
    MicrosoftAccessTokenData GetGraphAccessTokenApplication();

    /// <summary>
    /// Some end points require delegated authentication as per graph docs
    /// </summary>
    MicrosoftAccessTokenData GetGraphAccessTokenDelegated();

    /// <summary>
    /// Uses certificate app-only sign-in and defaults to the production cloud.
    /// </summary>
    ClientContext GetAzureADAppOnlyAuthenticatedCertificateContext(string siteUrl, AzureEnvironment environment = AzureEnvironment.Production);
    AzureEnvironment AzureEnvironment { get; }
    /// <summary>
    /// Settable, so callers can switch site-scoped access on or off after construction.
    /// </summary>
    bool IsSiteSelected { get; set; }
    ClientContext GetNetworkCredentialAuthenticatedContext(string siteUrl);
}
