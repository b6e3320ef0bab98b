/*
 * Carries license details for one source and destination platform pair, including its expiry date
 * and a separately set expired flag.
 */
namespace MelveVia.Web.API.DTO.Response;

public class LicensePlatformInfoDto
{
    public string Source { get; set; }
    public string Destination { get; set; }
    public DateTime Expiry { get; set; }
    public bool IsExpired { get; set; }
    public Migrate.Migration.Core.LicenseV2.LicenseType LicenseType { get; set; }
}
