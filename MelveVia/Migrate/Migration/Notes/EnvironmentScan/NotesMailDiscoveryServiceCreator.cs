using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using MelveVia.Grpc.Common.Models;
using System.Threading;

namespace MelveVia.Migrate.Migration.Notes.EnvironmentScan
{
    public class NotesMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory
    {
        /// <summary>
        /// The cancellation token is not passed on to the scanner.
        /// </summary>
        public IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration, ItemToScan user, IUserErrorTracker userErrorTracker, CancellationToken cancellationToken)
        {
            return new NotesMailScanner(user, user.ArchivePath, configuration, userErrorTracker);
        }
    }
}
