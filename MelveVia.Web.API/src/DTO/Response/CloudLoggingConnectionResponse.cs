/*
 * Returns the cloud logging platform connection, whether cloud logging is enabled, and its URL.
 */
namespace MelveVia.Web.API.DTO.Response;

public class CloudLoggingConnectionResponse
{
    public ConnectionDto PlatformConnectionEntry { get; set; } = default!;
    public bool CloudLoggingEnabled { get; set; }
    public string CloudLoggingUrl { get; set; } = default!;
}
