/*
 * Supplies the application access token to the Kiota authentication pipeline. GraphService wraps
 * an instance in BaseBearerTokenAuthenticationProvider, which calls GetAuthorizationTokenAsync to
 * get the bearer token, and that call asks this provider's MicrosoftAuthenticationManager for the
 * application token.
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

public class ApplicationTokenProvider : IAccessTokenProvider
{
    private readonly IMicrosoftAuthenticationManager _microsoftAuthenticationManager;

    public ApplicationTokenProvider(IGraphConfigurationResolver configurationResolver)
    {
        // The validator is created without any host list.
        AllowedHostsValidator = new AllowedHostsValidator();
        // Each provider builds a separate manager instance from the resolver it is given.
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
        // The uri, extra context and cancellation token are ignored. The token is fetched
        // synchronously and returned inside an already completed task.
        return Task.FromResult(_microsoftAuthenticationManager.GetGraphAccessTokenApplication().AccessToken);
    }

    public AllowedHostsValidator AllowedHostsValidator { get; }
}
