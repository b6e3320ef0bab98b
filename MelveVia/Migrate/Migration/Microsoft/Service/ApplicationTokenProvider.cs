using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using Microsoft.Kiota.Abstractions.Authentication;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Microsoft.Service
{
    /// <summary>
    /// Provides application-level OAuth access tokens for Microsoft Graph API calls.
    /// A token is requested from the authentication manager for every outgoing Graph request.
    /// </summary>
    public class ApplicationTokenProvider : IAccessTokenProvider
    {
        #region Members

        private readonly IMicrosoftAuthenticationManager _authManager;
        private readonly AllowedHostsValidator _allowedHostsValidator;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ApplicationTokenProvider class with the specified configuration.
        /// </summary>
        /// <param name="configurationResolver">The configuration resolver providing authentication and client settings for Microsoft services. Must not be
        /// null.</param>
        public ApplicationTokenProvider(IGraphConfigurationResolver configurationResolver)
        {
            // An empty host list on the validator means requests to any host will receive the
            // token.
            this._allowedHostsValidator = new AllowedHostsValidator();
            // Each provider creates its own authentication manager, so token state is not shared
            // with other providers.
            this._authManager = new MicrosoftAuthenticationManager(configurationResolver);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Gets an OAuth authorization token for the given URI using app-only (client credentials) authentication.
        /// </summary>
        /// <param name="uri">The target Graph API URI.</param>
        /// <returns>Raw access token string (without "Bearer" prefix).</returns>
        public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object> additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
        {
            // Runs synchronously. It blocks the caller for the duration of the token request, and
            // the uri and cancellation token are ignored.
            var token = this._authManager.GetGraphAccessTokenApplication().AccessToken;
            return Task.FromResult(token);
        }

        /// <summary>
        /// Gets the validator that checks whether requests are allowed for known hosts.
        /// </summary>
        public AllowedHostsValidator AllowedHostsValidator => this._allowedHostsValidator;

        #endregion Public Methods
    }
}
