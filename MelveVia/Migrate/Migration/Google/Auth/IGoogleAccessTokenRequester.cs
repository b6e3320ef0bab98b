/*
 * Asynchronously requests an OAuth token response for service account credential arguments, and
 * the request can be cancelled through a token.
 */
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2.Responses;

namespace MelveVia.Migrate.Migration.Google.Auth;

public interface IGoogleAccessTokenRequester
{
    Task<TokenResponse> GetAccessToken(ServiceAccountCredentialArguments credentialArguments,
        CancellationToken taskCancellationToken);
}
