/*
 * Counts the users of a Dropbox domain for a migration readiness check. ObtainDomainItems uses the
 * platform type given at construction to pick the export or import domain and the matching user
 * lookup. It then checks for cancellation and fires the items-obtained event with the user count,
 * and FormatResultMessage later reads the same result. The source lookup lists users through the
 * admin service and keeps their export names. The destination lookup lists team members through
 * the SDK service and keeps their emails.
 */
using MelveVia.Migrate.Common.MigrationReadiness;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.DomainItems;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Services;
using NLog;
using ObbeNo.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dropbox.Api.Team;
using PlatformType = MelveVia.Migrate.Migration.Core.DomainItems.PlatformType;

namespace MelveVia.Migrate.Migration.Dropbox.DomainItems
{
    public class DropboxDomainItemsCollector : BaseDomainItemsCollector
    {
        private readonly PlatformType _platformType;
        private readonly IRepositoryFactory _repositoryFactory;

        public DropboxDomainItemsCollector(Configuration configuration, PlatformType platformType, IRepositoryFactory repositoryFactory, CancellationToken token) 
            : base(configuration, token)
        {
            _platformType = platformType;
            // Required because both user lookups pass the factory into the service init arguments.
            // A null factory fails here rather than partway through collection.
            _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
        }

        //Log
        private static readonly Logger Logger = LogManager.GetLogger("TeamDriveDomainItemsCollector");

        /// <summary>
        /// Read items from Dropbox domain
        /// </summary>
        /// <returns></returns>
        protected override DomainItemsResult ObtainDomainItems()
        {
            // initialize
            DomainItemsResult result = new DomainItemsResult(_platformType == PlatformType.Source ? _configuration.ExportDomain : _configuration.ImportDomain)
            {
                Users = _platformType == PlatformType.Source ? GetUsersForSource() : GetUsersForDestination()
            };

            // Checked after the user listing returns, so a cancellation requested while users were
            // being listed is raised here, before the event fires or a result is returned.
            _token.ThrowIfCancellationRequested();

            FireItemsObtainedEvent(result.Users.Count);

            return result;
        }

        private HashSet<string> GetUsersForSource()
        {
            DropboxServiceInitArgs initArgs = 
                new DropboxServiceInitArgs(_configuration, DropboxMigrationProvider.Key, _repositoryFactory, UserType.Source, null);
            
            //List user
            DropboxAdminService dropboxAdminService = new DropboxAdminService(_configuration, initArgs);
            // The set ignores case, so export names that differ only in case are counted once.
            // That count is what the event and the result message report.
            return new HashSet<string>(dropboxAdminService.GetAllUsers().Select(x => x.ExportName), StringComparer.OrdinalIgnoreCase);
        }

        private HashSet<string> GetUsersForDestination()
        {
            DropboxServiceInitArgs initArgs =
                new DropboxServiceInitArgs(_configuration, DropboxMigrationProvider.Key, _repositoryFactory, UserType.Source, null);

            DropboxServiceFactory factory = new DropboxServiceFactory();
            return new HashSet<string>(factory.CreateDropboxSdkService(initArgs).GetUsers(new MembersListArg()).Select(x => x.Profile?.Email), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Format result message
        /// </summary>
        /// <param name="domainItems"></param>
        /// <returns></returns>
        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            // The localized template receives the domain as its first argument and the user count
            // as its second.
            return String.Format(
                _platformType == PlatformType.Source
                    ? MigrationReadinessTests.SourceData_Success
                    : MigrationReadinessTests.DestinationData_Success,
                domainItems.Domain, domainItems.Users.Count);
        }

        /// <summary>
        /// Log error
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="message"></param>
        protected override void LogError(Exception ex, string message)
        {
            Logger.Error(ex, message);
        }
    }
}
