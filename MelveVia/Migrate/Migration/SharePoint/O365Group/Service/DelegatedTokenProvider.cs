/*
 * Supplies the delegated access token to the Kiota authentication pipeline. GraphService wraps it
 * in BaseBearerTokenAuthenticationProvider, whose calls to GetAuthorizationTokenAsync fetch the
 * delegated token from this provider's MicrosoftAuthenticationManager.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common.Authentication;
using MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;
using Microsoft.Kiota.Abstractions.Authentication;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Service;

public class DelegatedTokenProvider : IAccessTokenProvider
{
    private readonly IMicrosoftAuthenticationManager _microsoftAuthenticationManager;

    public DelegatedTokenProvider(IGraphConfigurationResolver configurationResolver)
    {
        // The validator is built with no hosts passed in.
        AllowedHostsValidator = new AllowedHostsValidator();
        // A separate manager instance is created for each provider, built from the resolver it is
        // given.
        _microsoftAuthenticationManager = new MicrosoftAuthenticationManager(configurationResolver);
    }

    /// <summary>
    ///     Returns the Authenticated OAuth Token
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="additionalAuthenticationContext"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public Task<string> GetAuthorizationTokenAsync(Uri uri,
        Dictionary<string, object> additionalAuthenticationContext = default,
        CancellationToken cancellationToken = default)
    {
        // The uri, context and cancellation token are not used. The token is obtained
        // synchronously and wrapped in a completed task.
        return Task.FromResult(_microsoftAuthenticationManager.GetGraphAccessTokenDelegated().AccessToken);
    }

    public AllowedHostsValidator AllowedHostsValidator { get; }
}
