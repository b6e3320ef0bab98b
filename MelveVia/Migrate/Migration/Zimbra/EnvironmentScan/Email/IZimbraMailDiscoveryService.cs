using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;

namespace MelveVia.Migrate.Migration.Zimbra.EnvironmentScan.Email
{
    /// <summary>
    /// Discovers the mail items of a Zimbra mailbox for the environment scan.
    /// </summary>
    public interface IZimbraMailDiscoveryService : IEmailDiscoveryService
    {
    }
}
