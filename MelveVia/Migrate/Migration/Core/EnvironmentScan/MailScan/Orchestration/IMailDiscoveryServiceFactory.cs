/*
 * Builds an email discovery service for one user from the configuration, passing in an error
 * tracker and a cancellation token for the service to use.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using System.Threading;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration
{
    public interface IMailDiscoveryServiceFactory
    {
        IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration, ItemToScan user, IUserErrorTracker userErrorTracker, CancellationToken cancellationToken);
    }
}
