using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;

namespace MelveVia.Migrate.Migration.Google.EnvironmentScan.MailScan.Email;

/// <summary>
/// Discovers the mail items of a Gmail user for the environment scan.
/// </summary>
public interface IGoogleMailDiscoveryService : IEmailDiscoveryService
{
}
