using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;

namespace MelveVia.Migrate.Migration.GroupWise.EnvironmentScan.Email
{
    /// <summary>
    /// Discovers the mail items of a GroupWise mailbox for the environment scan.
    /// </summary>
    public interface IGroupwiseMailDiscoveryService : IEmailDiscoveryService
    {
    }
}
