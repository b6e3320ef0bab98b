/*
 * Collects the user names of the configured export domain from cloud storage, for either the
 * source or the destination side, and reports the result. ObtainDomainItems sets up a storage
 * service for that side, reads every user and keeps their export names in a case-insensitive set.
 * It then fires the item-count event and checks for cancellation after the read and again after
 * the event. FormatResultMessage turns the result into that side's localized success message, and
 * LogError sends the base class's errors to this type's logger.
 */
using System;
using System.Linq;
using System.Threading;
using MelveVia.Migrate.Common.MigrationReadiness;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.DomainItems;
using PlatformType = MelveVia.Migrate.Migration.Core.DomainItems.PlatformType;
using NLog;
using ObbeNo.Localization;

namespace MelveVia.Migrate.Migration.Azure
{
    public class AzureDomainItemsCollector : BaseDomainItemsCollector
    {
        private readonly PlatformType _platformType;
        private static readonly Logger Log = LogManager.GetLogger(nameof(AzureDomainItemsCollector));

        public AzureDomainItemsCollector(Configuration configuration, PlatformType platformType,
            CancellationToken token) : base(configuration, token)
        {
            _platformType = platformType;
        }

        protected override DomainItemsResult ObtainDomainItems()
        {
            // Groups is left as an empty collection, so only users are collected for the domain.
            var result = new DomainItemsResult { Domain = _configuration.ExportDomain, Groups = new() };
            // The flag is true only for the source side, so one collector type reads whichever
            // side it was built for.
            var storageService = new AzureCloudStorageService(_configuration, _platformType == PlatformType.Source);
            // Init is called on the new service before any users are read from it.
            storageService.Init();
            var users = storageService.GetAllUsers();
            _token.ThrowIfCancellationRequested();

            // Names are compared ordinally and ignoring case, so export names that differ only in
            // case count once; for example, 'Ann' and 'ANN' give a Users count of 1.
            result.Users = new(
                users.Select(user => user.ExportName), StringComparer.OrdinalIgnoreCase);

            FireItemsObtainedEvent(result.Users.Count);
            _token.ThrowIfCancellationRequested();

            return result;
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            // Each side uses its own success message; both receive the domain and the user count as
            // format arguments.
            return string.Format(
                _platformType == PlatformType.Source
                    ? MigrationReadinessTests.SourceData_Success
                    : MigrationReadinessTests.DestinationData_Success,
                domainItems.Domain, domainItems.Users.Count);
        }

        protected override void LogError(Exception ex, string message)
        {
            Log.Error(ex, message);
        }
    }
}
