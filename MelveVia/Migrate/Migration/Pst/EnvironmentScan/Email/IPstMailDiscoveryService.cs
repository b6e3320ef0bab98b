using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;

namespace MelveVia.Migrate.Migration.Pst.EnvironmentScan.Email
{
    /// <summary>
    /// Discovers the mail items of a user's PST files for the environment scan.
    /// </summary>
    public interface IPstMailDiscoveryService : IEmailDiscoveryService
    {
    }
}
