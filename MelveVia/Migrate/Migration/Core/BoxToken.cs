/*
 * Request model for a Box token refresh: grant type, refresh token, client id and client secret,
 * serialized under snake_case names such as "grant_type". It has no logic or defaults, so unset
 * fields serialize as null.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core;

public class BoxToken
{
    private string _grant_type;
    private string _refresh_token;
    private string _client_id;
    private string _client_secret;

    public BoxToken()
    {
    }

    [JsonProperty("grant_type")]
    public string GrantType
    {
        get => _grant_type;
        set => _grant_type = value;
    }

    [JsonProperty("refresh_token")]
    public string RefreshToken
    {
        get => _refresh_token;
        set => _refresh_token = value;
    }

    [JsonProperty("client_id")]
    public string ClientId
    {
        get => _client_id;
        set => _client_id = value;
    }

    [JsonProperty("client_secret")]
    public string ClientSecret
    {
        get => _client_secret;
        set => _client_secret = value;
    }
}
