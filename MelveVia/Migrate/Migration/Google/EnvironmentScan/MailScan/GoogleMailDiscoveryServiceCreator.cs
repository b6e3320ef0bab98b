/*
 * Builds the Gmail discovery service that a mail environment scan uses for one item. Only items
 * whose export type is exactly "User" get a service. Any other item is logged and yields null, so
 * callers must handle a null result. The service gets the item, the configuration and the caller's
 * error tracker. It also gets three retry policies built from the same configured Gmail retry
 * count: one untyped, one for message-list responses and one for single-message responses.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using MelveVia.Migrate.Migration.Google.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.Google.Policies;
using NLog;
using System.Threading;

namespace MelveVia.Migrate.Migration.Google.EnvironmentScan.MailScan
{
    public class GoogleMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(GoogleMailDiscoveryServiceCreator));

        public IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration, ItemToScan user, IUserErrorTracker userErrorTracker, CancellationToken cancellationToken)
        {
            // The check is ordinal and case-sensitive, so an export type such as "user" is
            // rejected as well.
            if (user.ExportType != "User")
            {
                _logger.Warn("Unable to create email discovery service for migration item '{UserExportUserName}' with export type '{UserExportType}'. A mail environment scan can only be performed for user accounts.", user.ExportUserName, user.ExportType);
                return null;
            }

            return new GoogleMailDiscoveryService(user, configuration, GoogleApiPolicyHelper.RetryWithExponentialBackOff(configuration.GMailRetryCount), GoogleApiPolicyHelper.RetryWithExponentialBackOff<global::Google.Apis.Gmail.v1.Data.ListMessagesResponse>(configuration.GMailRetryCount), GoogleApiPolicyHelper.RetryWithExponentialBackOff<global::Google.Apis.Gmail.v1.Data.Message>(configuration.GMailRetryCount), userErrorTracker);
        }
    }
}
