/*
 * Exports one Oracle Communications account: contacts and calendars go through their own
 * exporters, and mail goes through a generic IMAP exporter built from the mapped IMAP
 * configuration. Process wraps the base processing so that an HTTP 401 from the contacts or
 * calendar server becomes a credentials exception. The ProcessAccount override runs address books,
 * calendars and mail in that order, and only for plain user and shared private store accounts.
 * Each step runs only when the user's matching flag is set, and only after the export name, import
 * name and password have been checked. The Test methods exercise each connection without a real
 * user or statistics and merge what they return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Imap;
using NLog;

namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    public class OracleCommunicationsUserExporter : UserExporterBase
    {
        /// <summary>
        /// Sets the shared logger that every method below writes to.
        /// </summary>
        static OracleCommunicationsUserExporter()
        {
            _logger = LogManager.GetLogger(nameof(OracleCommunicationsUserExporter));
        }

        public OracleCommunicationsUserExporter(Configuration configuration) : base(configuration) { }

        public override ResultStatus Process(UserConfiguration user)
        {
            // Wrapping the whole base run means a 401 raised anywhere during contacts or calendar
            // export surfaces as one clear credentials error.
            return CheckForErrors<ResultStatus>(() => base.Process(user));
        }

        protected override void ProcessAccountFailedItems(IUserStatistics statistics)
        {
            // Retrying failed items is not offered for this source, so the request is handed to
            // the base handler for unsupported retries.
            base.ProcessFailedItemsNotSupported();
        }
        /// <summary>
        /// The base step is overridden with an empty body, so no platform check runs before
        /// migration for this source.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
        {
        }

        protected override void ProcessAccount(IUserStatistics statistics)
        {
            _logger.Info("ProcessAccount");

            // Any other account type returns without exporting anything and without updating a
            // status.
            if (_user.ObjectType == UserType.E_User || _user.ObjectType == UserType.E_SharedPrivatestore)
            {
                ExportAddressBooks(statistics);
                ExportCalendars(statistics);
                ExportMail(statistics);
            }
        }

        internal void ExportAddressBooks(IUserStatistics statistics)
        {
            if (_user.ProcessContacts)
            {
                statistics.UpdateStatus("Contacts", MigrationState.E_WorkInProgress);
                _logger.Info("Addressbook migration started");
                // The check runs after the status is set to in progress, so an empty export name,
                // import name or password throws while the status still shows work in progress.
                ThrowIfConfigurationIncomplete(_user);

                var exporter = new OracleCommunicationsAddressBookExporter(_configuration, _user, statistics, _monitor);
                exporter.ProcessAddressBooks();

                _logger.Info("Addressbook migration completed");
            }
        }

        internal void ExportCalendars(IUserStatistics statistics)
        {
            if (_user.ProcessCalendar)
            {
                statistics.UpdateStatus("Calendar", MigrationState.E_WorkInProgress);
                _logger.Info("Calendar migration started");
                ThrowIfConfigurationIncomplete(_user);

                var exporter = new OracleCommunicationsCalendarExporter(_configuration, _user, statistics, _monitor);
                exporter.ProcessCalendars();

                _logger.Info("Calendar migration completed");
            }
        }

        internal void ExportMail(IUserStatistics statistics)
        {
            if (_user.ProcessMail)
            {
                statistics.UpdateStatus("Mail", MigrationState.E_WorkInProgress);
                _logger.Info("Mail migration started");
                ThrowIfConfigurationIncomplete(_user);

                // The IMAP exporter is disposed when the block ends, even if ProcessFolders
                // throws.
                using (var imapExporter = new GenericImapExporter(ImapConfigurationMapper.ImapConfiguration(_configuration), _user, statistics, _monitor))
                {
                    imapExporter.ProcessFolders();
                }

                _logger.Info("Mail migration completed");
            }
        }

        public List<string> TestConnection()
        {
            // A null result from any test becomes an empty list, so the concatenation below never
            // fails. The merged list keeps the order address books, then calendars, then mail.
            var addressBooksFailedItems = TestAddressBookConnection() ?? new List<string>();
            var calendarFailedItems = TestCalendarConnection() ?? new List<string>();
            var mailFailedItems = TestMailConnection() ?? new List<string>();

            return addressBooksFailedItems.Concat(calendarFailedItems).Concat(mailFailedItems).ToList();
        }

        public List<string> TestAddressBookConnection()
        {
            // No user and no statistics are passed, so this call only lists address books to show
            // that the server can be reached.
            var exporter = new OracleCommunicationsAddressBookExporter(_configuration, null, null, _monitor);
            return exporter.GetAddressBooks();
        }

        public List<string> TestCalendarConnection()
        {
            var exporter = new OracleCommunicationsCalendarExporter(_configuration, null, null, _monitor);
            // Calendars are listed for the configured test name rather than for a migrated user.
            return exporter.GetCalendars(_configuration.OracleCommunicationsTestName);
        }

        public List<string> TestMailConnection()
        {
            try
            {
                var imapConfiguration = ImapConfigurationMapper.ImapConfiguration(_configuration);
                UserConfiguration testUser;

                // Basic and OAuth logins use the admin name and password. Every other
                // authentication mode uses the separate test name and password.
                if (imapConfiguration.ImapAuthentication != ImapAuthentication.E_Basic &&
                    imapConfiguration.ImapAuthentication != ImapAuthentication.E_OAuth)
                {
                    testUser = new UserConfiguration(imapConfiguration);
                    testUser.ExportName = imapConfiguration.ImapTestName;
                    testUser.Password = imapConfiguration.ImapTestPassword;
                }
                else
                {
                    testUser = new UserConfiguration(imapConfiguration);
                    testUser.ExportName = imapConfiguration.ImapAdminName;
                    testUser.Password = imapConfiguration.ImapAdminPassword;
                }

                using (var imapExporter = new GenericImapExporter(imapConfiguration, testUser, null, null))
                {
                    return imapExporter.TestConnection();
                }
            }
            catch (Exception ex)
            {
                // An IMAP error whose message contains "must be authenticated" is reported as
                // wrong credentials. Any other exception is rethrown with its stack trace intact.
                if (ex.Message != null && ex.Message.Contains("must be authenticated"))
                {
                    throw new OracleCommunicationExporterException("Wrong IMAP credentials");
                }

                throw;
            }
        }

        /// <summary>
        /// Runs the export and turns a rejected login of the contacts or calendar server into an
        /// export exception that says so; any other failure passes unchanged.
        /// </summary>
        private T CheckForErrors<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (System.Net.WebException ex) when ((ex.Response as System.Net.HttpWebResponse)?.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                throw new OracleCommunicationExporterException("Wrong Oracle Communications credentials", ex);
            }
        }

        /// <summary>
        /// Throws an argument exception for the first empty value among the export name, import
        /// name and password, in that order.
        /// </summary>
        private void ThrowIfConfigurationIncomplete(UserConfiguration configuration)
        {
            ThrowIf.Argument.IsEmpty(configuration.ExportName, nameof(configuration.ExportName));
            ThrowIf.Argument.IsEmpty(configuration.ImportName, nameof(configuration.ImportName));
            ThrowIf.Argument.IsEmpty(configuration.Password, nameof(configuration.Password));
        }
    }
}
