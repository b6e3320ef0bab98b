/*
 * Carries the domain name and license key that the portal payload classes inherit.
 */
namespace MelveVia.Migrate.Migration.Core.MigrationStats;

public class StatisticsForPortalBase
{
    public string DomainName { get; set; }
    public string LicenseKey { get; set; }
}
