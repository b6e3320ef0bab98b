/*
 * JSON model that reads only the "access_token" field of a token response.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core;

public class BoxJWTToken
{
    private string _access_token;

    public BoxJWTToken()
    {
    }

    [JsonProperty(PropertyName = "access_token")]
    public string Access_token
    {
        get => _access_token;
        set => _access_token = value;
    }
}
