/*
 * Top-level JSON model pairing BoxAppSettings with an enterprise id, named "boxAppSettings" and
 * "enterpriseID" in JSON, with no logic.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core;

public class BoxJWTAuthModel
{
    private BoxAppSettings _boxAppSettings;
    private string _enterpriseID;

    public BoxJWTAuthModel()
    {
    }

    [JsonProperty(PropertyName = "boxAppSettings")]
    public BoxAppSettings BoxAppSettings
    {
        get => _boxAppSettings;
        set => _boxAppSettings = value;
    }

    [JsonProperty(PropertyName = "enterpriseID")]
    public string EnterpriseID
    {
        get => _enterpriseID;
        set => _enterpriseID = value;
    }
}
