/*
 * Drives the Exchange Web Services side of a per-user export. Each Export method checks the user's
 * Process flag, reports a running status, and passes the shared configuration and Exchange service
 * to a type-specific importer or exporter. After calendar processing, stored entries flagged
 * DeleteAfterImport are purged for five item types. The Test methods probe Exchange, SharePoint,
 * an Office 365 group and delegated Graph access, and report failures as
 * ExchangeWSExporterException. The SharePoint and group tests share one lazily created factory, so
 * the resolver settings of whichever test runs first stay in effect for later ones.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.ExchangeWS.Export.ExportItemSource;
using MelveVia.Migrate.Migration.ExchangeWS.Export;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    public partial class ExchangeWsUserImporter
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string _exportDomainUserEmail;
        private readonly Configuration _configuration;
        private readonly string? _exportUserPassword;
        private readonly string? _o365GroupEmail;
        private readonly string? o365RunAsUser;
        /// <summary>
        /// Stays null until TestConnectionsSharePoint or TestO365Group assigns it with ??=. After
        /// that, the same factory and the ConfigurationResolver it was built with are reused for
        /// the life of this instance.
        /// </summary>
        private IOneDriveSharePointObjectFactory _oneDriveSharePointObjectFactory = null!;
        private readonly ExchangeService _exchangeService;

        internal ExchangeService GetExchangeService() => _exchangeService;

        /// <summary>
        /// Probes the connection by fetching the Inbox folder. Only a WebException is turned into
        /// ExchangeWSExporterException; any other exception propagates unchanged.
        /// </summary>
        public void TestConnection()
        {
            try
            {
                GetExchangeService().GetFolder(Independentsoft.Exchange.StandardFolder.Inbox, true);
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    // WebHeaderCollection.GetValues returns null when the header is missing, hence
                    // the check below. Present values are joined with single spaces, so header
                    // values A and B give the message "{ex.Message} A B".
                    var errorMessages = ex.Response.Headers.GetValues("X-ExceptionMessage");
                    var exceptionMessages = new StringBuilder();
                    var separator = string.Empty;

                    if (errorMessages != null)
                    {
                        foreach (var message in errorMessages)
                        {
                            exceptionMessages.Append(separator);
                            exceptionMessages.Append(message);
                            separator = " ";
                        }
                    }

                    throw new ExchangeWSExporterException($"{ex.Message} {exceptionMessages}");
                }

                // Reached only when the exception carries no HTTP response, so only its own
                // message is reported.
                throw new ExchangeWSExporterException($"{ex.Message}");
            }
        }

        /// <summary>
        /// Does nothing unless ProcessCalendar is set. The status update comes before the import so
        /// progress shows while CalendarImporter runs, and the DeleteAfterImport cleanup follows
        /// it.
        /// </summary>
        internal void ExportCalendar(UserConfiguration user, IUserStatistics stats, ExchangeFolderMigrator folderMigrator, ExchangeCategoryManager categoryManager)
        {
            if (user.ProcessCalendar)
            {
                stats.UpdateStatus("Processing Calendar", MigrationState.Running);

                Logger.Info(LoggerMessages.ProcessingCalendar);
                var ecp = new CalendarImporter(_configuration, GetExchangeService(), user, folderMigrator, categoryManager, _exportUserPassword, _o365GroupEmail, o365RunAsUser);
                ecp.ProcessCalendar(stats);

                // Runs only after ProcessCalendar returns normally; if the import throws, the
                // flagged entries are left in place.
                DeleteProcessedAppointments(user);
            }
        }

        /// <summary>
        /// Purges every stored entry of this import name that is marked DeleteAfterImport, for the
        /// mail, appointment, task, contact and note stores in turn. One try surrounds the whole
        /// loop, so an exception on one type is logged as a warning and the remaining types are not
        /// purged.
        /// </summary>
        private void DeleteProcessedAppointments(UserConfiguration user)
        {
            try
            {
                var factories = new List<Type>();
                // The mail type comes from MailMessageFactory rather than a fixed class. The loop
                // compares against the same call to choose the fourth DbAccessFactory argument,
                // which is false only for mail and true for the four internal item types.
                factories.Add(MailMessageFactory.GetConcreteType());
                factories.Add(typeof(InternalAppointment));
                factories.Add(typeof(InternalTask));
                factories.Add(typeof(InternalContact));
                factories.Add(typeof(InternalNote));

                foreach (var t in factories)
                {
                    var dbAccess = DbAccessFactory.Create(_configuration, t, user.ImportName,
                        t != MailMessageFactory.GetConcreteType(), false, false);

                    //delete executed
                    var filterDelete = new Dictionary<string, object>
                    {
                        {"ImportName", user.ImportName},
                        {"DeleteAfterImport", true}
                    };

                    var entriesDelete = dbAccess.GetEntries(filterDelete, true);
                    foreach (var item in entriesDelete)
                        dbAccess.Delete(item.Id);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(LoggerMessages.ProcessCalendar_Warning, ex.Message);
            }
        }

        /// <summary>
        /// Contacts use the generic ExchangeItemMigrator, which, unlike the task and note paths,
        /// receives no category manager.
        /// </summary>
        internal void ExportContacts(UserConfiguration user, IUserStatistics stats, ExchangeFolderMigrator folderMigrator)
        {
            if (user.ProcessContacts)
            {
                stats.UpdateStatus(ItemTypeHelper.Contact.FullName, MigrationState.Running);

                Logger.Info(LoggerMessages.ProcessingContacts);
                var cti = new ExchangeItemMigrator(_configuration, GetExchangeService(), user.ImportName, folderMigrator);
                cti.MigrateAll(stats);
            }
        }

        internal void ExportTasks(UserConfiguration user, IUserStatistics stats, ExchangeFolderMigrator folderMigrator, ExchangeCategoryManager categoryManager)
        {
            if (user.ProcessTasks)
            {
                stats.UpdateStatus(ItemTypeHelper.Task.FullName, MigrationState.Running);

                Logger.Info(LoggerMessages.ProcessingTasks);
                var eti = new RepeatingItemImporter(_configuration, GetExchangeService(), user.ImportName, folderMigrator, categoryManager);
                eti.ImportRepeatingItems(stats);
            }
        }

        internal void ExportNotes(UserConfiguration user, IUserStatistics stats, ExchangeFolderMigrator folderMigrator, ExchangeCategoryManager categoryManager)
        {
            if (user.ProcessNotes)
            {
                stats.UpdateStatus(ItemTypeHelper.Note.FullName, MigrationState.Running);

                Logger.Info(LoggerMessages.ProcessingNotes);
                var eni = new NoteExporter(_configuration, GetExchangeService(), user.ImportName, folderMigrator, categoryManager);
                eni.ImportNotes(stats);
            }
        }

        /// <summary>
        /// Rejects an empty email, then builds a SharePoint Online service for a temporary
        /// UserConfiguration whose ImportName is that email and runs its connection tests. A null
        /// service becomes an ExchangeWSExporterException.
        /// </summary>
        public void TestConnectionsSharePoint(string userEmail)
        {
            ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));

            // Only the first call creates the factory, with the resolver's third argument fixed to
            // true. If TestO365Group ran first, its factory and flag are reused instead.
            _oneDriveSharePointObjectFactory ??= new OneDriveSharePointObjectFactory(new ConfigurationResolver(_configuration, Direction.Export, true));
            var onlineService = _oneDriveSharePointObjectFactory?.CreateSharePointOnlineService(new UserConfiguration(_configuration) { ImportName = userEmail }, null, true, false, null);
            if (onlineService == null)
            {
                throw new ExchangeWSExporterException($"issue in CreateSharePointOnlineService");
            }

            onlineService.TestConnections();
        }

        /// <summary>
        /// Allowed only with Office365AccountDelegation authentication. Any other method throws
        /// before a factory is created, and the message names the current method.
        /// </summary>
        public void TestO365Group(string o365GroupEmail, bool checkIsSharePointTestShouldRun)
        {
            var authenticationMethod = _configuration.ExchangeWsAuthenticationMethod;
            if (authenticationMethod != ExchangeWSAuthenticationMethod.Office365AccountDelegation)
                throw new ExchangeWSExporterException(
                    @$"You must select {authenticationMethod} or use 'logonCredentialOffice365' {
                            "ConfigurationResolverAttribute"
                        }  to test o365 group");

            // If a factory already exists, checkIsSharePointTestShouldRun is ignored and the
            // cached factory is used as built.
            _oneDriveSharePointObjectFactory ??= new OneDriveSharePointObjectFactory(
                new ConfigurationResolver(_configuration, Direction.Export, checkIsSharePointTestShouldRun));

            var onlineService =
                _oneDriveSharePointObjectFactory.CreateGraphGroupService();
            if (onlineService == null)
            {
                throw new ExchangeWSExporterException($"issue in CreateSharePointService");
            }

            // ExchangeWsDomainName is passed with the null-forgiving operator, so this test relies
            // on the domain name being configured.
            onlineService?.TestO365Group(o365GroupEmail, _configuration.ExchangeWsDomainName!);
        }

        /// <summary>
        /// Builds a fresh, uncached factory on each call and discards the returned user. The call
        /// therefore signals success only by returning, and failure by throwing.
        /// </summary>
        public void TestGetUserDelegated(bool checkIsSharePointTestShouldRun)
        {
            _ = new OneDriveSharePointObjectFactory(
                new ConfigurationResolver(_configuration, Direction.Export, checkIsSharePointTestShouldRun)).CreateGraphService().Users.GetUserDelegated();
        }
    }
}
