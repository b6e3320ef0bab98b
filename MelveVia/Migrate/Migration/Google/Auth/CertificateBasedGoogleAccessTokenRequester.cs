/*
 * Gets an OAuth access token for a service account that authenticates with a certificate.
 * GetAccessToken builds a Google credential from the arguments' email, scopes and certificate.
 * BuildAssertion then signs a one-hour JWT with that credential's key. The JWT is posted to the
 * credential's token server, and the token response is returned unchanged.
 */
using System.Globalization;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Http;
using Google.Apis.Json;
using Newtonsoft.Json;
using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Google.Auth;

namespace MelveVia.Migrate.Migration.Google.Auth;

public class CertificateBasedGoogleAccessTokenRequester : MelveVia.Migrate.Migration.Google.Auth.IGoogleAccessTokenRequester {
    private static readonly Logger logger = LogManager.GetLogger("CertificateBasedGoogleAccessTokenRequester");

    public async Task<TokenResponse> GetAccessToken(
        ServiceAccountCredentialArguments credentialArguments,
        CancellationToken taskCancellationToken)
    {
        // https://developers.google.com/identity/protocols/OAuth2ServiceAccount
        // Create a SHA256 signature of the header and claim set.

        // for directory api it has to be impersonated a client user
        // Here we need the certificate
        var serviceAccount = new global::Google.Apis.Auth.OAuth2.ServiceAccountCredential(
            new global::Google.Apis.Auth.OAuth2.ServiceAccountCredential.Initializer(credentialArguments.ServiceAccountEmail) {Scopes = credentialArguments.Scopes}
                .FromCertificate(credentialArguments.Certificate));

        // In some cases the user email is necessary
        var assertion = BuildAssertion(serviceAccount, credentialArguments.UserId, credentialArguments.Scopes);

        // Only the credential's HTTP client, token URL and clock are used. The assertion sent is
        // the one built here, so the optional "sub" claim takes effect.
        return await new GoogleAssertionTokenRequest {Assertion = assertion}.ExecuteAsync(serviceAccount.HttpClient, serviceAccount.TokenServerUrl, taskCancellationToken, serviceAccount.Clock);
    }

    private static string BuildAssertion(global::Google.Apis.Auth.OAuth2.ServiceAccountCredential serviceAccount, string user, IEnumerable<string> scopes)
    {
        var now = serviceAccount.Clock.UtcNow;
        // Cache the conversion to Unix timestamp
        var unixTimestampNow = ConvertToUnixTimestamp(now);
        // Both timestamps come from the credential's clock and are one hour apart. For example, an
        // iat of 1700000000 gives an exp of 1700003600.
        var unixTimestampHourLater = ConvertToUnixTimestamp(now.AddHours(1));

        var claims = new List<Claim>
                     {
                         new Claim("aud", "https://oauth2.googleapis.com/token"),
                         new Claim("iat", unixTimestampNow.ToString(CultureInfo.InvariantCulture)),
                         new Claim("exp", unixTimestampHourLater.ToString(CultureInfo.InvariantCulture)),
                         new Claim("iss", serviceAccount.Id),
                         new Claim("scope", string.Join(" ", scopes))
                     };
        // With no user id, no "sub" claim is sent, and the token is issued for the service account
        // itself rather than on behalf of a user.
        if (!string.IsNullOrEmpty(user)) {
            claims.Add(new Claim("sub", user));
        }

        var securityToken = new global::Microsoft.IdentityModel.Tokens.SigningCredentials(
            new global::Microsoft.IdentityModel.Tokens.RsaSecurityKey(serviceAccount.Key),
            "RS256");

        // Issuer and audience are passed as null because they are already in the claims list.
        // Passing them here as well would duplicate them.
        var token = new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(null, null, claims, null, null, securityToken);
        return new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().WriteToken(token);
    }

    // Helper method to convert DateTime to Unix timestamp
    private static long ConvertToUnixTimestamp(DateTime dateTime)
    {
        // Counts seconds since the Unix epoch, rounded to the nearest second, after converting the
        // time to UTC.
        return (long)Math.Round((dateTime.ToUniversalTime() - new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero)).TotalSeconds);
    }
}
