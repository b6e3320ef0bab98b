using System.Text.Json.Serialization;

namespace ObbeNo.Domain.AzureActiveDirectory.Models;

/// <summary>
/// The start of a device code sign-in as the portal reads it (the web API's
/// GetUserCodeAndDeviceTokenResponse): the code to poll with, the user's code and where to enter it.
/// </summary>
public class DeviceCodeModel
{
    [JsonPropertyName("device_code")]
    public string DeviceCode { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;

    public string UrlDeviceFlow { get; set; } = string.Empty;

    [JsonPropertyName("user_code")]
    public string UserCode { get; set; } = string.Empty;
}
