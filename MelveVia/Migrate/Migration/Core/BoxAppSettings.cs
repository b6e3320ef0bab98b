/*
 * JSON model for Box app settings holding the client id and secret plus a nested BoxAppAuth,
 * serialized under camelCase names such as "clientID". It is nested inside BoxJWTAuthModel.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core;

public class BoxAppSettings
{
    private string _clientID;
    private string _clientSecret;
    private BoxAppAuth _appAuth;

    public BoxAppSettings()
    {
    }

    [JsonProperty(PropertyName = "clientID")]
    public string ClientID
    {
        get => _clientID;
        set => _clientID = value;
    }

    [JsonProperty(PropertyName = "clientSecret")]
    public string ClientSecret
    {
        get => _clientSecret;
        set => _clientSecret = value;
    }

    [JsonProperty(PropertyName = "appAuth")]
    public BoxAppAuth AppAuth
    {
        get => _appAuth;
        set => _appAuth = value;
    }
}
