/*
 * Carries a device-flow sign-in reply: the device and user codes, a message and the verification
 * URL.
 */
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.Response
{
    public class GetUserCodeAndDeviceTokenResponse
    {
        /// <summary>
        /// The snake_case names follow OAuth device-flow fields, while the other properties use
        /// default naming.
        /// </summary>
        [JsonPropertyName("device_code")]
        public string DeviceCode { get; set; } = string.Empty;

        public string Message { get; set; } = string.Empty;

        public string UrlDeviceFlow { get; set; } = string.Empty;

        [JsonPropertyName("user_code")]
        public string UserCode { get; set; } = string.Empty;
    }
}
