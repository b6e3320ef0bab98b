/*
 * Supplies the mail scan with a GroupWise email discovery service for one user. The user's
 * ArchivePath is handed to the service alongside the user. The cancellation token is not passed
 * on.
 */
using System.Threading;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using MelveVia.Migrate.Migration.GroupWise.EnvironmentScan.Email;

namespace MelveVia.Migrate.Migration.GroupWise.EnvironmentScan
{
    public class GroupwiseMailDiscoveryCreator : IMailDiscoveryServiceFactory
    {
        public IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration, ItemToScan user, IUserErrorTracker userErrorTracker, CancellationToken cancellationToken)
        {
            return new GroupwiseMailDiscoveryService(user, user.ArchivePath, configuration, userErrorTracker);
        }
    }
}
