/*
 * Builds a GenericImapMailDiscoveryService for one user, taking the hostname from the configured
 * IMAP server address and the special-folder mappings from ImapSpecialFolderService.
 */
using System.Threading;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using MelveVia.Migrate.Migration.Imap.EnvironmentScan.Email;
using MelveVia.Grpc.Common.Models;

namespace MelveVia.Migrate.Migration.Imap.EnvironmentScan
{
    public class GenericImapMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory
    {
        public IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration, ItemToScan user, IUserErrorTracker userErrorTracker, CancellationToken cancellationToken)
        {
            var hostname = configuration.ImapServerAddress;
            var specialFolderMappings = new ImapSpecialFolderService(configuration).GetMappings();
            // useConfig is left at its default of true, which the discovery service passes on to
            // its login.
            return new GenericImapMailDiscoveryService(hostname, user, configuration, specialFolderMappings, userErrorTracker);
        }
    }
}
