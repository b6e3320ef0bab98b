/*
 * Lists the users of an Amazon cloud storage account for a migration readiness check. The base
 * collector supplies the configuration and cancellation token. ObtainDomainItems queries the
 * storage service, turning the platform type into the service's flag, and reduces the users to a
 * case-insensitive set of export names with no groups. FormatResultMessage then builds the source
 * or destination success text from that result, and LogError sends failures to this class's
 * logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MelveVia.Migrate.Common.MigrationReadiness;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.DomainItems;
using PlatformType = MelveVia.Migrate.Migration.Core.DomainItems.PlatformType;
using NLog;

namespace MelveVia.Migrate.Migration.Amazon
{
    public class AmazonDomainItemsCollector : BaseDomainItemsCollector
    {
        private readonly PlatformType _platformType;

        public AmazonDomainItemsCollector(Configuration configuration, PlatformType platformType, CancellationToken token)
            : base(configuration, token)
        {
            _platformType = platformType;
        }

        private static readonly Logger _logger = LogManager.GetLogger("MelveVia.Migrate.Migration.Amazon.AmazonDomainItemsCollector");

        protected override DomainItemsResult ObtainDomainItems()
        {
            var result = new DomainItemsResult
            {
                Domain = _configuration.ExportDomain,
                Groups = new Dictionary<string, HashSet<string>>()
            };

            // The source side passes true and the destination side false; the import monitor
            // builds its services with false.
            var service = new AmazonCloudStorageService(_configuration, _platformType == PlatformType.Source);
            var users = service.GetAllUsers();
            _token.ThrowIfCancellationRequested();

            // OrdinalIgnoreCase makes names that differ only in case count once, so "Ann" and
            // "ann" give a count of 1, the number the event and the result message report.
            result.Users = new HashSet<string>(users.Select(x => x.ExportName), StringComparer.OrdinalIgnoreCase);

            FireItemsObtainedEvent(result.Users.Count);
            _token.ThrowIfCancellationRequested();

            return result;
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            return string.Format(
                _platformType == PlatformType.Source ?
                    ObbeNo.Localization.MigrationReadinessTests.SourceData_Success :
                    ObbeNo.Localization.MigrationReadinessTests.DestinationData_Success,
                domainItems.Domain,
                domainItems.Users.Count);
        }

        protected override void LogError(Exception ex, string message)
        {
            _logger.Error(ex, message);
        }
    }
}
