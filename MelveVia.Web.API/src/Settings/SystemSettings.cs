/*
 * Holds settings with defaults: two strings set from fixed values, a cache expiration of 12 hours
 * and an empty widget key.
 */
namespace MelveVia.Web.API.Settings;

public class SystemSettings
{
    public string KbLinksSourceUrl { get; set; } = e.sp(1650957500);
    public string DefaultKbBaseUrl { get; set; } = e.sp(1650957516);
    public int CacheExpirationHours { get; set; } = 12;
    public string ZendeskWidgetKey { get; set; } = string.Empty;
}
