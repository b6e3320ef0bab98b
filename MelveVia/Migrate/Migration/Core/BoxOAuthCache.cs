/*
 * Cached Box OAuth token for one user, with JSON names matching the token response fields. The
 * parameterized constructor passes the configuration and a fixed name to InternalBase and uses the
 * user email as Id. Save and Clear delegate to the base storage.
 */
using MelveVia.Migrate.Common;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core;

public class BoxOAuthCache : InternalBase
{
    private string _access_token;
    /// <summary>
    /// Defaults to empty rather than null, so a cache without a refresh token still serializes a
    /// string.
    /// </summary>
    private string _refresh_token = string.Empty;
    private int _expires_in;
    private string _locker;
    private string _token_type;

    public BoxOAuthCache(Configuration configuration, string userEmail) : base(configuration, "BoxOauthCache")
    {
        base.Id = userEmail;
    }

    public BoxOAuthCache()
    {
    }

    [JsonProperty(PropertyName = "access_token")]
    public string AccessToken
    {
        get => _access_token;
        set => _access_token = value;
    }

    [JsonProperty(PropertyName = "refresh_token")]
    public string RefreshToken
    {
        get => _refresh_token;
        set => _refresh_token = value;
    }

    [JsonProperty(PropertyName = "expires_in")]
    public int ExpiresIn
    {
        get => _expires_in;
        set => _expires_in = value;
    }

    /// <summary>
    /// Has no JsonProperty, so Newtonsoft uses the property name "Locker".
    /// </summary>
    public string Locker
    {
        get => _locker;
        set => _locker = value;
    }

    [JsonProperty(PropertyName = "token_type")]
    public string TokenType
    {
        get => _token_type;
        set => _token_type = value;
    }

    public override bool Save()
    {
        // Always passes true to the base overload.
        return base.Save(true);
    }

    public void Clear()
    {
        // A null _dbAccess makes this a no-op rather than throwing.
        _dbAccess?.Clear();
    }
}
