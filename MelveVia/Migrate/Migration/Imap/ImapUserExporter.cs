/*
 * Runs the IMAP part of a per-user migration and tests connection settings. A mailbox-type user
 * gets a GenericImapExporter that walks the folders and is then disposed. TestConnection picks
 * admin or test credentials from the authentication method and returns the folder names the
 * exporter reports. Failed-item reprocessing goes to the base's not-supported handling.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;

namespace MelveVia.Migrate.Migration.Imap
{
    public class ImapUserExporter : UserExporterBase
    {
        /// <summary>
        /// Runs once before the type is first used, assigning the logger the instance methods write
        /// to.
        /// </summary>
        static ImapUserExporter()
        {
            _logger = LogManager.GetLogger(nameof(ImapUserExporter));
        }

        public ImapUserExporter(Configuration configuration) : base(configuration)
        {
        }

        public override ResultStatus Process(UserConfiguration user)
        {
            return base.Process(user);
        }

        protected override void ProcessAccountFailedItems(IUserStatistics statistics)
        {
            ProcessFailedItemsNotSupported();
        }

        protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
        {
        }

        protected override void ProcessAccount(IUserStatistics statistics)
        {
            _logger.Info($"Exporting IMAP for IMAP migration");
            // Only Mailbox and MailboxWithArchive users have mail exported; any other object type
            // does nothing here.
            if (_user.ObjectType == UserType.Mailbox || _user.ObjectType == UserType.MailboxWithArchive)
            {
                MigrateMail(_user, statistics);
            }

        }

        internal void MigrateMail(UserConfiguration user, IUserStatistics statistics)
        {
            if (!user.ProcessMail)
            {
                return;
            }

            statistics.UpdateStatus("Exporting Mail", MigrationState.Running);
            _logger.Info($"Exporting E-mail");
            // The using block disposes the exporter even if ProcessFolders throws, after the
            // status has already been set to running.
            using (var imapBaseExporter = GetImapExporter(_configuration, user, statistics, _monitor))
            {
                imapBaseExporter.ProcessFolders();
            }

            _logger.Info($"Exporting E-mail - COMPLETED");

        }

        /// <summary>
        /// Test the configuration specified, and return a list of folders found in the account.
        /// </summary>
        /// <returns>List of folder names</returns>
        /// <exception cref="ImapExporterException"></exception>
        public List<string> TestConnection()
        {
            // use admin credentials if configured, otherwise test user credentials. 
            UserConfiguration user;
            // LoginImpersonate and LoginMaster both authenticate as the admin, so the test uses
            // the admin name and password; LoginUser, or any other value, uses the test account.
            if (_configuration.ImapAuthentication == ImapAuthentication.LoginImpersonate || _configuration.ImapAuthentication == ImapAuthentication.LoginMaster)
            {
                // login using admin credentials
                user = new UserConfiguration(_configuration)
                {
                    ExportName = _configuration.ImapAdminName, Password = _configuration.ImapAdminPassword
                };
            }
            else
            {
                user = new UserConfiguration(_configuration)
                {
                    ExportName = _configuration.ImapTestName, Password = _configuration.ImapTestPassword
                };
            }

            return TestConnection(_configuration, user);
        }

        private List<string> TestConnection(Configuration configuration, UserConfiguration user)
        {
            try
            {
                using (var _exporter = GetImapExporter(configuration, user))
                {
                    return _exporter.TestConnection();
                }
            }
            catch (Exception ex)
            {
                // Only the localhost refusal is rewrapped with a clearer message; any other error
                // is rethrown with throw; so its original stack trace is kept.
                if (ex.Message != null && ex.Message.Contains("Use of localhost not allowed"))
                {
                    throw new ImapExporterException("Hostname for Imap/Exchange tenant must not be localhost or 127.0.0.1");
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Statistics and monitor default to null so a connection test can build an exporter
        /// without a running migration.
        /// </summary>
        private ImapBaseExporter GetImapExporter(Configuration configuration, UserConfiguration user, IUserStatistics statistics = null, IImportMonitor monitor = null)
        {
            return new GenericImapExporter(configuration, user, statistics, monitor);
        }
    }
}
