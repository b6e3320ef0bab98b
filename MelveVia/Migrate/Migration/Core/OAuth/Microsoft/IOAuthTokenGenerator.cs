/*
 * Async Exchange token fetch for a service configuration, a token cache key from configuration and
 * optional resource, and an async token endpoint lookup by domain; both async results are
 * nullable.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;

#nullable enable

namespace MelveVia.Migrate.Migration.Core.OAuth.Microsoft
{
    public interface IOAuthTokenGenerator
    {
        Task<MicrosoftAccessTokenData?> GetExchangeTokenAsync(AuthenticatedServiceConfiguration configuration);
        string TokenKey(AuthenticatedServiceConfiguration configuration, string? resource = null);
        Task<Uri?> GetTokenEndpoint(string domain);
    }
}
