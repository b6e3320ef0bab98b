/*
 * Connects the importer to the destination Exchange for one mailbox. It picks the endpoint,
 * chooses whose credentials sign in, sets impersonation and the server version on an
 * AuthenticatedService, then wraps that service with the import's timeout and retry settings.
 * Every step runs once in the constructor, so the service is ready before any import call.
 */
using System.Net;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    public partial class ExchangeWsUserImporter
    {
        /// <summary>
        /// Signs in to the destination Exchange: its direct EWS URL when one is set, else its
        /// autodiscovery URL, with the admin's credentials, impersonating the mailbox the items go
        /// to. The import settings (timeout, retries, longest wait) wrap the service.
        /// </summary>
        public ExchangeWsUserImporter(Configuration configuration, string userId, string adminName, string adminPassword,
            string sourceUserName, string sourceUserPassword, UserType? sourceUserType, Dictionary<string, string>? userMap = null)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _exportDomainUserEmail = sourceUserName;
            _exportUserPassword = sourceUserPassword;

            var url = !string.IsNullOrEmpty(configuration.ExchangeWsDirectEWSUrl)
                ? configuration.ExchangeWsDirectEWSUrl
                : configuration.ExchangeWsAutoDiscoveryUrl;
            // OwnCredentials signs in with the sourceUserName and password passed in; every other
            // method uses the admin pair.
            ICredentials credentials = configuration.ExchangeWsCredentialMethod == ExchangeCredentialMethod.OwnCredentials
                ? AutodiscoverClient.BuildCredential(sourceUserName, sourceUserPassword)
                : AutodiscoverClient.BuildCredential(adminName, adminPassword);

            var service = new AuthenticatedService(url, credentials, configuration, false);
            // sourceUserType matters here: a shared mailbox or meeting room is impersonated as the
            // admin under modern authentication, and not at all otherwise.
            service.ApplyImpersonation(userId, sourceUserName, sourceUserType);
            service.RequestServerVersion = ExchangeVersionMapper.Map(configuration, Direction.Import);

            // Export = false marks this wrapper as the import side, matching Direction.Import
            // above.
            _exchangeService = new ExchangeService(new ExchangeServiceConfiguration
            {
                Service = service,
                Timeout = configuration.ExchangeWsTimeout,
                UserEmail = sourceUserName,
                UserId = userId,
                RetryCount = configuration.ExchangeWsRetryCount,
                MaxWait = configuration.ExchangeWsMaxWaitTime,
                Export = false
            }, configuration);
        }
    }
}
