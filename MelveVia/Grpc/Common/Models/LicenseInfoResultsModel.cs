/*
 * License check result; Newtonsoft.Json maps the camelCase JSON names onto these properties.
 */
using Newtonsoft.Json;

namespace MelveVia.Grpc.Common.Models;

public class LicenseInfoResultsModel
{
    [JsonProperty("licenseIsValid")]
    public bool LicenseIsValid { get; set; }

    [JsonProperty("licenseMessage")]
    public string LicenseMessage { get; set; }
} 
