using Google.Apis.Auth.OAuth2.Responses;

namespace MelveVia.Migrate.Migration.Google.Auth;

/// <summary>
/// A token response that also carries the time the access token stops being used (its lifetime
/// less a safety margin), as ServiceAccountCredential2 keeps it.
/// </summary>
public class GDataTokenResponse : TokenResponse
{
    public DateTime Expiry { get; set; }
}
