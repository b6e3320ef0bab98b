using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Common.MigrationReadiness;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.DomainItems;
using NLog;
using ObbeNo.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MelveVia.Migrate.Migration.Notes.DomainItems
{
    public class LotusNotesDomainItemsCollector : BaseDomainItemsCollector
    {
        private static readonly Logger _logger = LogManager.GetLogger("MelveVia.Migrate.Migration.Lotus.Notes.DomainItems.LotusNotesDomainItemsCollector");

        public LotusNotesDomainItemsCollector(Configuration configuration, CancellationToken token)
            : base(configuration, token)
        {

        }

        protected override DomainItemsResult ObtainDomainItems()
        {
            DomainItemsResult domainItems = new DomainItemsResult(_configuration.ExportDomain);

            // Users are listed under the configured Windows account, so reading the directory uses
            // that account's rights.
            Impersonator.RunAsUser(_configuration.NotesWindowsUserName, _configuration.NotesWindowsPassword, _configuration.NotesLogonType, () =>
            {
                var notesUserService = new NotesUserService(_configuration);
                var translatedNotesUsers = notesUserService.GetAllUsers(true, null);
                _token.ThrowIfCancellationRequested();

                // The set ignores case, so export names that differ only in case count as one
                // user.
                domainItems.Users = new HashSet<string>(translatedNotesUsers.Select(x => x.ExportName), StringComparer.OrdinalIgnoreCase);
            });

            // If the delegate throws before Users is set, this line can fail as well.
            FireItemsObtainedEvent(domainItems.Users.Count);

            return domainItems;
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            return string.Format(
                MigrationReadinessTests.SourceData_Success,
                /*{0}*/ domainItems.Domain,
                /*{1}*/ domainItems.Users.Count);
        }

        protected override void LogError(Exception ex, string message)
        {
            _logger.Error(ex, message);
        }
    }
}
