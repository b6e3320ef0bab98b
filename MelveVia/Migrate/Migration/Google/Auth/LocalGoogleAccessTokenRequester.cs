using System;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2.Responses;

namespace MelveVia.Migrate.Migration.Google.Auth;

/// <summary>
/// Hands out a local access token for an hour without reaching a sign-in service, as the Google
/// Data stand-in's OAuthUtil does. ServiceAccountCredential2 uses it when no requester is
/// registered and the Google API stand-ins serve from a local folder (GOOGLE_APIS_LOCAL_ROOT is
/// set); the stand-in services do not check tokens. A token for a credential that acts as a user
/// names that user (base64url between the dots), so the stand-ins know whose data a call asks for.
/// </summary>
public sealed class LocalGoogleAccessTokenRequester : IGoogleAccessTokenRequester
{
    public const string LocalRootVariable = "GOOGLE_APIS_LOCAL_ROOT";

    public static bool IsLocalRun => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(LocalRootVariable));

    public Task<TokenResponse> GetAccessToken(ServiceAccountCredentialArguments credentialArguments,
        CancellationToken taskCancellationToken)
    {
        taskCancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(new TokenResponse
        {
            AccessToken = "local." + (string.IsNullOrEmpty(credentialArguments?.UserId) ? ""
                : Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credentialArguments.UserId)).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".")
                + Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_'),
            TokenType = "Bearer",
            ExpiresInSeconds = 3600,
            IssuedUtc = DateTime.UtcNow
        });
    }
}
