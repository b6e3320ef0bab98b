using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using Microsoft.Kiota.Abstractions.Authentication;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Microsoft.Service
{
    /// <summary>
    /// Implements an access token provider for delegated Microsoft Graph authentication.
    /// </summary>
    public class DelegatedTokenProvider : IAccessTokenProvider
    {
        #region Members

        private readonly IMicrosoftAuthenticationManager _authManager;
        private readonly AllowedHostsValidator _allowedHostsValidator;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DelegatedTokenProvider.
        /// </summary>
        /// <param name="configurationResolver">The configuration resolver.</param>
        public DelegatedTokenProvider(IGraphConfigurationResolver configurationResolver)
        {
            // An empty allowed-host list means the token is attached for every host.
            this._allowedHostsValidator = new AllowedHostsValidator();
            this._authManager = new MicrosoftAuthenticationManager(configurationResolver);
        }

        /// <summary>
        /// Gets an OAuth token for delegated authentication.
        /// </summary>
        public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object> additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
        {
            // A synchronous call wrapped in a completed task. The uri and cancellation token are
            // ignored.
            var result = this._authManager.GetGraphAccessTokenDelegated();
            return Task.FromResult(result.AccessToken);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Gets the validator that checks whether requests are allowed for known hosts.
        /// </summary>
        public AllowedHostsValidator AllowedHostsValidator => this._allowedHostsValidator;

        #endregion Public Methods
    }
}
