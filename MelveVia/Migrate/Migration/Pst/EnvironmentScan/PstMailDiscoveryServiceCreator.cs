/*
 * Turns a user's archive path string into a list of PST file paths and builds a
 * PstMailDiscoveryService for them.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using System;
using System.Threading;
using MelveVia.Grpc.Common.Models;
using Independentsoft.Pst;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Pst.EnvironmentScan.Email;

namespace MelveVia.Migrate.Migration.Pst.EnvironmentScan
{
    public class PstMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory
    {
        public IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration, ItemToScan user, IUserErrorTracker userErrorTracker, CancellationToken cancellationToken)
        {
            // Entries are split on semicolons and empty ones are dropped, so "a.pst;;b.pst;" gives
            // two paths. Entries are not trimmed, and a null ArchivePath throws here.
            var pstPath = user.ArchivePath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            return new PstMailDiscoveryService(user, pstPath, configuration, userErrorTracker);
        }
    }
}
