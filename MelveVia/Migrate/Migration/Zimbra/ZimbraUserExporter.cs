/*
 * Exports one user's Zimbra mailbox. GetMigrator opens a fresh token and ZimbraService, resolves
 * exactly one matching account or resource, builds the REST endpoint and loads the folder tree
 * over SOAP. ProcessAccount then runs the mail, contact, calendar and task passes that the user's
 * settings enable, and ProcessAccountFailedItems re-runs recorded folder and message failures.
 * Each pass creates a ZimbraFolderExporter per folder, shares one address set across the folders
 * of that pass, checks Controller.Stop before each folder and flushes memory after exports.
 * _zimbraService and _zimbraUser are set only by GetMigrator, so it must run before any pass or
 * retry uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Zimbra
{
    public class ZimbraUserExporter : UserExporterBase
    {
        /// <summary>
        /// Replaced on each GetMigrator call; the failed-message retry later fetches items through
        /// it.
        /// </summary>
        private ZimbraService _zimbraService;
        
        /// <summary>
        /// The single resolved account or resource; every ZimbraFolderExporter receives it.
        /// </summary>
        private ZimbraUser _zimbraUser;

        static ZimbraUserExporter()
        {
            // Gives the inherited static _logger a category named after this class.
            _logger = LogManager.GetLogger(nameof(ZimbraUserExporter));
        }

        public ZimbraUserExporter(Configuration configuration) : base(configuration)
        {
        }

        #region UserExporterBase Members
        
        /// <summary>
        /// Only stores the user configuration; no request is sent.
        /// </summary>
        public void TestConnection(UserConfiguration user)
        {
            this._user = user;
        }
        
        protected override void ProcessAccountFailedItems(IUserStatistics statistics)
        {
            // The folder tree is loaded, with its logins and SOAP calls, even when mail processing
            // is off and nothing below runs.
            ZimbraFolderLoader exportIdentifier = this.GetMigrator(statistics);
            if (this._user.ProcessMail)
            {
                if (this._user.ObjectType == UserType.Account 
                    || this._user.ObjectType == UserType.Archive)
                {
                    // Folder retries run first, re-exporting each matched folder whole through
                    // ProcessMessages, before single failed messages are retried.
                    this.ProcessFolderFailedItems(statistics, exportIdentifier);
                    this.ProcessMessageFailedItems(statistics, exportIdentifier);
                }
            }
        }
        
        protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
        {
        }
        
        /// <summary>
        /// Loads the folder tree, then exports the mail (of accounts and archives, from the folders
        /// the folder rules allow), contacts, calendars and tasks that the user is set to migrate.
        /// </summary>
        protected override void ProcessAccount(IUserStatistics statistics)
        {
            // Runs the passes of this class over the loaded folders.
            ZimbraFolderLoader loader = this.GetMigrator(statistics);
            if (this._user.ProcessMail && (this._user.ObjectType == UserType.Account || this._user.ObjectType == UserType.Archive))
            {
                // Only folders accepted by loader.IsMigrationAllowed are exported; ToList
                // evaluates the filter once before the pass starts.
                this.ProcessMessages(loader.GetMailFolders().Where(loader.IsMigrationAllowed).ToList(), statistics);
            }
            if (this._user.ProcessContacts)
            {
                this.ProcessContacts(loader.GetContactFolders(), statistics);
            }
            if (this._user.ProcessCalendar)
            {
                this.ProcessCalendars(loader.GetCalendarFolders(), statistics);
            }
            if (this._user.ProcessTasks)
            {
                this.ProcessTasks(loader.GetTaskFolders(), statistics);
            }
        }

        // Status lines of the passes.
        private string FolderScript => "Reading folders";
        private string ContactImportStart => "Exporting contacts";
        private string TaskImportStart => "Exporting tasks";
        private string CalendarImportStart => "Exporting calendars";

        private ZimbraFolderLoader GetMigrator(IUserStatistics statistics)
        {
            ZimbraFolderLoader exportIdentifier;
            // A new token per call means a fresh admin login and, when ExportName is non-empty, a
            // delegated login for that user.
            ZimbraToken token = new ZimbraToken(_configuration, _user.ExportName);
            _zimbraService = new ZimbraService(token, _configuration);

            // Test connectivity to SOAP endpoint.
            _logger.Info("MigrationType : {0}", _configuration.MigrationType);
            // This probe only informs: a failure is logged at Info level and the method carries
            // on.
            try
            {
                string response = this._zimbraService.RequestAccountData(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress));
                _logger.Info("GetServerRequest Successful. Response length : {0}", response?.Length ?? 0);
            }
            catch (Exception e)
            {
                _logger.Info("GetServerRequest Failed. Response : {0}", e.Message);
            }

            _logger.Info("ProcessMail : {0}, ProcessCalendar : {1}, ProcessContacts : {2}", _user.ProcessMail.ToString(), _user.ProcessCalendar.ToString(), _user.ProcessContacts.ToString());

            List<ZimbraUser> zUsers;
            // Any export type other than Account or Archive is looked up as a resource.
            if (!this._user.ExportObjectType.Equals(UserType.Account)
                && !this._user.ExportObjectType.Equals(UserType.Archive))
            {
                zUsers = this._zimbraService.GetResource(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), 
                    _user.ExportName);
            }
            else
            {
                zUsers = this._zimbraService.GetAccount(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), 
                    _user.ExportName);
            }

            ZimbraUser zimbraUser;
            // Exactly one match is required; zero or several results both stop the export with
            // ZimbraExporterException.
            if (zUsers.Count == 1)
            {
                zimbraUser = zUsers[0];
            }
            else
            {
                throw new ZimbraExporterException($"Couldn't find the user: {this._user.ExportName}");
            }

            this._zimbraUser = zimbraUser;

            // The REST URL uses ZimbraConnectionProtocol and ZimbraRESTPort, separate from the
            // SOAP protocol and port. Its host is the user's own server only when
            // ZimbraDirectMailboxConnection is set.
            string restEndpointUrl = ZimbraRestClient.GetZimbraRestEndpoint(_configuration.ZimbraConnectionProtocol.Equals(ConnectionProtocol.Https), 
                _configuration.ZimbraDirectMailboxConnection ? _zimbraUser.Server : _configuration.ZimbraServerAddress,
                _configuration.ZimbraRESTPort, 
                _user.ExportName);
            exportIdentifier = new ZimbraFolderLoader(_configuration, restEndpointUrl);

            try
            {
                statistics.UpdateStatus(this.FolderScript, MigrationState.PROGRESSING);

				string response = this._zimbraService.RequestSoapUrl(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress));
                // This throw is caught just below and wrapped again, so the final message reads
                // "Failed to get the folder list Failed to access the account..." followed by the
                // rest of the text.
                if (string.IsNullOrEmpty(response))
                {
                    throw new ZimbraExporterException("Failed to access the account. Check if the Zimbra Endpoint URL, Admin Gateway is correct.");
                }

				exportIdentifier.LoadFolders(response);
                _logger.Debug("Mailbox structure is :");
                foreach (ZimbraFolder folder in exportIdentifier.GetFolders())
                {
                    _logger.Debug(folder);
                }
            }
            catch (Exception e)
            {
                // Any failure while reading or loading folders is rethrown as
                // ZimbraExporterException, keeping the original as inner exception.
                throw new ZimbraExporterException("Failed to get the folder list " + e.Message, e);
            }

            return exportIdentifier;
        }
        
		private void ProcessMessages(List<ZimbraFolder> folders, IUserStatistics statistics)
        {
            // One set is shared by reference across every folder exporter of this pass, and
            // cleared in finally whether the pass succeeds or fails.
            var emailAddresses = new HybridSet<string>(true);
            statistics.UpdateStatus(this.ContactImportStart, MigrationState.PROGRESSING);
            try
            {
                foreach (ZimbraFolder folder in folders)
                {
                    if (Controller.Stop)
                    {
                        // Stopping is signalled by throwing; the outer catch sees Controller.Stop
                        // set, skips the error log and rethrows.
                        throw new Exception(Constants.StopMsg);
                    }
                    // Example: folder UuId f1 and ImportName u1 give retry id f1-u1. The record is
                    // created before exporting so that a failure below can be saved against it.
                    string retryId = $"{folder.UuId}-{this._user.ImportName}";
                    FailedItemRetry failedItemRetry = this.GetFailedItemManager().CreateFailedItemRetry(this._configuration, this._user.ImportName, retryId, MessageType.Folder, ZimbraFailedItemHelper.CreateMailId(folder.FolderId), this._user.ExportName);
                    try
                    {
                        _logger.Info("Processing Contact Folder: {0} for MigrationType: {1}", (string.IsNullOrEmpty(folder.Name) ? folder.FolderType.ToString() : folder.Name), this._configuration.MigrationType);
                        ZimbraFolderExporter cp = new ZimbraFolderExporter(this._configuration, folder, this._zimbraUser, this._user, ref emailAddresses, this._monitor, base.GetFailedItemManager());
                        cp.ExportMail(statistics);
                    }
                    catch (ImportThreadException)
                    {
                        // ImportThreadException ends the whole pass; any other exception is saved
                        // as a folder error, and the loop moves on to the next folder.
                        throw;
                    }
                    catch (Exception e)
                    {
                        ItemResult.SaveFolderError(this._configuration, statistics, this._user.ImportName, folder.Name, e, failedItemRetry, retryId);
                    }
                    MemoryUtils.FlushMemory(true);
                }
                // Runs once after all folders, with the Mail message type; a null monitor skips
                // it.
                this._monitor?.ProcessStoredIds(statistics, MessageType.Mail, null);
            }
            catch (Exception e)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(e, "Generic import error for ProcessContacts");
                }
                throw;
            }
            finally
            {
                emailAddresses.Clear();
            }
        }

        private void ProcessTasks(List<ZimbraFolder> folders, IUserStatistics statistics)
        {
            var emailAddresses = new HybridSet<string>(true);
            statistics.UpdateStatus(this.TaskImportStart, MigrationState.PROGRESSING);
            try
            {
                foreach (ZimbraFolder folder in folders)
                {
                    if (Controller.Stop)
                    {
                        throw new Exception(Constants.StopMsg);
                    }
                    _logger.Info("Processing Task Folder: {0}", string.IsNullOrEmpty(folder.Name) ? @"root" : folder.Name);
                    ZimbraFolderExporter tp = new ZimbraFolderExporter(this._configuration, folder, this._zimbraUser, this._user, ref emailAddresses, null, base.GetFailedItemManager());
                    // There is no per-folder catch here, so one failing folder ends the task pass
                    // and the error propagates after logging.
                    tp.ExportTasks(statistics);
                    MemoryUtils.FlushMemory(true);
                }
            }
            catch (Exception e)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(e, "Generic import error for ProcessTasks");
                }
                throw;
            }
            finally
            {
                emailAddresses.Clear();
            }
        }

        private void ProcessContacts(List<ZimbraFolder> folders, IUserStatistics statistics)
        {
            var emailAddresses = new HybridSet<string>(true);
            statistics.UpdateStatus(this.ContactImportStart, MigrationState.PROGRESSING);
            try
            {
                foreach (ZimbraFolder folder in folders)
                {
                    if (Controller.Stop)
                    {
                        throw new Exception(Constants.StopMsg);
                    }
                    _logger.Info("Processing Contact Folder: {0}", string.IsNullOrEmpty(folder.Name) ? @"root" : folder.Name);
                    ZimbraFolderExporter cp = new ZimbraFolderExporter(this._configuration, folder, this._zimbraUser, this._user, ref emailAddresses, null, base.GetFailedItemManager());
                    // Every folder gets ExportContacts with true before any folder gets it with
                    // false in the second loop, and both loops use the same emailAddresses set.
                    cp.ExportContacts(statistics, true);
                    MemoryUtils.FlushMemory(true);
                }

                foreach (ZimbraFolder folder in folders)
                {
                    if (Controller.Stop)
                    {
                        throw new Exception(Constants.StopMsg);
                    }
                    _logger.Info("Completing Contact Folder: {0}", string.IsNullOrEmpty(folder.Name) ? @"root" : folder.Name);
                    ZimbraFolderExporter cp = new ZimbraFolderExporter(this._configuration, folder, this._zimbraUser, this._user, ref emailAddresses, null, base.GetFailedItemManager());
                    cp.ExportContacts(statistics, false);
                    MemoryUtils.FlushMemory(true);
                }
            }
            catch (Exception e)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(e, "Generic import error for ProcessContacts");
                }
                throw;
            }
            finally
            {
                emailAddresses.Clear();
            }
        }

        private void ProcessCalendars(List<ZimbraFolder> folders, IUserStatistics statistics)
        {
            var emailAddresses = new HybridSet<string>(true);
            statistics.UpdateStatus(this.CalendarImportStart, MigrationState.PROGRESSING);
            try
            {
                foreach (ZimbraFolder folder in folders)
                {
                    if (Controller.Stop)
                    {
                        throw new Exception(Constants.StopMsg);
                    }

                    // Only the first folder of type Calendar is exported, then the loop breaks; if
                    // there is none, this loop exports nothing.
                    if (folder.FolderType == BasicFolderType.Calendar)
                    {
                        _logger.Info("Processing Calendar Folder: {0}",
                            string.IsNullOrEmpty(folder.Name) ? @"root" : folder.Name);
                        ZimbraFolderExporter calendarProcessor = new ZimbraFolderExporter(this._configuration, folder,
                            this._zimbraUser, this._user, ref emailAddresses, null, base.GetFailedItemManager());
                        calendarProcessor.ExportAppointments(statistics);
                        MemoryUtils.FlushMemory(true);

                        break;
                    }
                }

                // UserCalendar folders are exported only when MigrateAllCalendars is set. Memory
                // is flushed after every folder in the list, including folders that were skipped.
                if (this._configuration.MigrateAllCalendars)
                {
                    foreach (ZimbraFolder folder in folders)
                    {
                        if (Controller.Stop)
                        {
                            throw new Exception(Constants.StopMsg);
                        }

                        if (folder.FolderType == BasicFolderType.UserCalendar)
                        {
                            _logger.Info("Processing User Calendar Folder: {0}", folder.Name);
                            ZimbraFolderExporter calendarProcessor = new ZimbraFolderExporter(this._configuration, folder,
                                this._zimbraUser, this._user, ref emailAddresses, null, base.GetFailedItemManager());
                            calendarProcessor.ExportAppointments(statistics);
                        }

                        MemoryUtils.FlushMemory(true);
                    }
                }
            }
            catch (Exception e)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(e, "Generic import error for ProcessCalendars");
                }
                throw;
            }
            finally
            {
                emailAddresses.Clear();
            }
        }

        public static void TestAdminConnection(Configuration configuration)
        {
            // Building the token already logs in as admin and, if ZimbraTestUserName is set, as
            // that user. The GetAccount lookup of the admin name follows, and any failure reaches
            // the caller as an exception.
            ZimbraToken token = new ZimbraToken(configuration, configuration.ZimbraTestUserName);
            ZimbraService zimbraService = new ZimbraService(token, configuration);

            // Test target mailbox.
            zimbraService.GetAccount(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress), configuration.ZimbraAdminName);
        }

        public static void TestDelegatedSOAPConnection(Configuration configuration)
        {
            // Same token setup as TestAdminConnection; only the final call differs, using
            // RequestSoapUrl instead of an account lookup.
            ZimbraToken token = new ZimbraToken(configuration, configuration.ZimbraTestUserName);
            ZimbraService zimbraService = new ZimbraService(token, configuration);

            // Test target mailbox.
            zimbraService.RequestSoapUrl(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress));
        }

        #endregion UserExporterBase Members

        #region Failed Item Processors
        
        private void ProcessMessageFailedItems(IUserStatistics statistics, ZimbraFolderLoader exportIdentifier)
        {
            // Fetches this user's failed Mail items; an empty result ends the method before any
            // request is made.
            IEnumerable<FailedItemRetry> failedItemRetries = base.GetFailedItemManager()
                .GetFailedItems(this._configuration, this._user.ImportName, MessageType.Mail, statistics.UserExportName);
            if (failedItemRetries.IsNullOrEmpty())
            {
                _logger.Debug("ProcessMessageFailedItems NO ITEMS Returned for : {0}", this._user.ImportName);
                return;
            }
            string mailId = default;
            foreach (FailedItemRetry failedItemRetry in failedItemRetries)
            {
                // Records whose source ids yield no mail id are logged and left unprocessed.
                if (!ZimbraFailedItemHelper.GetMail(failedItemRetry.SourceIds, out mailId))
                {
                    _logger.Warn("{0} could not be retrieved for id = {1} and it will not be reprocessed", @"MailId", failedItemRetry.Id);
                }
                else
                {
                    string imapId = failedItemRetry.Id;
                    ItemResultExport itemResultExport = ItemExporterBase.GetItemResultExport(this._configuration, imapId, failedItemRetry.UserId, failedItemRetry.MigrationItemType);
                    // A fresh ZimbraFolder only parses the fetched item and backs the folder
                    // exporter; the real parent folder comes from the loaded tree.
                    ZimbraFolder folder = new ZimbraFolder(this._configuration);

                    try
                    {
                        string response = this._zimbraService.RequestSoapWithToken(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), mailId);
                        if (string.IsNullOrEmpty(response))
                        {
                            throw new ZimbraExporterException("Failed to get the message.");
                        }
                        ZimbraItem message = folder.ParseItem(_zimbraService, response);

                        if (message == null)
                        {
                            throw new ZimbraExporterException("Failed to retrieve supplied Item with Id of " + imapId);
                        }

                        // The parent is the loaded folder whose FolderId equals the item's
                        // ParentId; a null on either side never matches.
                        ZimbraFolder parentFolder = exportIdentifier.GetFolders().FirstOrDefault(x => x.FolderId != null && message.ParentId != null && x.FolderId.Equals(message.ParentId));
                        if (parentFolder == null)
                        {
                            throw new ZimbraExporterException("Failed to retrieve the parent folder for Item with Id of " + imapId);
                        }

                        // Each retried item gets its own address set, unlike the set shared across
                        // a whole pass in ProcessMessages.
                        HybridSet<string> hashes = new HybridSet<string>(true);
                        ZimbraFolderExporter cp = new ZimbraFolderExporter(this._configuration, folder, this._zimbraUser, this._user, ref hashes, this._monitor, base.GetFailedItemManager());
                        IMigrationStep processor = new ZimbraMailExporter(this._configuration, message, this._user, parentFolder, cp.GetSession(), base.GetFailedItemManager());
                        cp.ExportItem(statistics, processor, message);
                    }
                    catch (Exception ex)
                    {
                        // A failure for one item is saved against its export result, and the loop
                        // continues with the next record.
                        ItemExporterBase.SaveItemError(itemResultExport, imapId, failedItemRetry.MigrationItemType, ex, null);
                    }
                }
            }
            // Stored ids are processed once, after all retries, with the Mail message type.
            this._monitor?.ProcessStoredIds(statistics, MessageType.Mail, null);
        }
        
        private void ProcessFolderFailedItems(IUserStatistics statistics, ZimbraFolderLoader exportIdentifier)
        {
            IEnumerable<FailedItemRetry> failedItemRetries = base.GetFailedItemManager().GetFailedItems(this._configuration, this._user.ImportName, MessageType.Folder, statistics.UserExportName);
            if (failedItemRetries.IsNullOrEmpty())
            {
                _logger.Debug("ProcessMessageFailedItems NO ITEMS Returned for : {0}", this._user.ImportName);
                return;
            }
            foreach (FailedItemRetry failedItemRetry in failedItemRetries)
            {
                string folderId = null;
                // The folder id is taken from the record's source ids through the same helper used
                // for message ids above.
                if (!ZimbraFailedItemHelper.GetMail(failedItemRetry.SourceIds, out folderId))
                {
                    _logger.Warn("{0} could not be retrieved for id = {1} and it will not be reprocessed", @"MailId", failedItemRetry.Id);
                }
                else
                {
                    // String == compares values; the first folder with that FolderId is taken, and
                    // an id with no loaded folder is skipped without a log entry.
                    ZimbraFolder item = (from x in exportIdentifier.GetFolders()
                                         where x.FolderId == folderId
                                         select x).FirstOrDefault();
                    if (item != null)
                    {
                        // Re-exports the whole folder through ProcessMessages, which creates a new
                        // failed-item record for it and runs its own ProcessStoredIds for mail.
                        this.ProcessMessages(new List<ZimbraFolder> { item }, statistics);
                    }
                }
            }
            // After all folder retries, stored ids are processed with the Folder message type.
            _monitor?.ProcessStoredIds(statistics, MessageType.Folder, null);
        }

        #endregion
    }
}
