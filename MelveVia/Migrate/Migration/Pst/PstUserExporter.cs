/*
 * Exports one user's PST archives by running each content exporter over every archive file, and
 * retries mail items that failed earlier. ArchivePath may list several files separated by
 * semicolons. Each file is made reachable and processed in turn, and a failure in one file stops
 * the remaining ones because ProcessPst rethrows. Within a file, mail runs first, then contacts,
 * calendar, tasks and notes, and each is followed by a monitor pass when a monitor is set. The
 * constructor also fills a static table of special-folder names that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelveVia.Migrate.Migration.Core;
using System.Linq;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core.Windows;

namespace MelveVia.Migrate.Migration.Pst
{
    public class PstUserExporter : UserExporterBase
    {
        /// <summary>
        /// Static, so each new exporter replaces the table that all callers see through
        /// SpecialFolderNames.
        /// </summary>
        private static Dictionary<string, string> _specialFolderNames;

        public PstUserExporter(Configuration configuration) : base(configuration)
        {
            _logger = NLog.LogManager.GetLogger("MelveVia.Migrate.Migration.Pst");
            // A fresh dictionary is needed before filling it, because
            // InitSpecialFolderNameParameter uses Add and would throw on keys left by an earlier
            // instance.
            SetSpecialFolderNames(new Dictionary<string, string>());
            InitSpecialFolderNames(configuration.PstSpecialFolderNames);
        }

        public static Dictionary<string, string> SpecialFolderNames => _specialFolderNames;

        private static void SetSpecialFolderNames(Dictionary<string, string> names)
        {
            _specialFolderNames = names;
        }

        protected override void ProcessAccount(IUserStatistics statistics)
        {
            ProcessPstFolder(statistics);
        }

        void ProcessPstFolder(IUserStatistics statistics)
        {
            string pstFile = _user.ArchivePath;
            if (string.IsNullOrEmpty(pstFile))
            {
                throw new ExportException("No archive path defined for migration");
            }
            statistics.UpdateStatus("Calculating items to export", MigrationState.InProgress);
            // RemoveEmptyEntries makes "a.pst;;b.pst;" yield two files. A path made only of
            // separators yields none, so nothing is processed after the status update.
            var psts = pstFile.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var pst in psts)
            {
                // An UNC path needs the root to be active for the path to be viewable
                // We are not using impersonation, so we need to reconnect the root ourselves
                WindowsFileUtils.EnsureUncAvailability(Path.GetDirectoryName(pst));
                ProcessPst(pst, statistics);
            }
        }

        /// <summary>
        /// Keys are the default names; values are the configured name at each special-folder index,
        /// or the default when none is configured.
        /// </summary>
        private void InitSpecialFolderNames(IList<string> configurationNames)
        {
            InitSpecialFolderNameParameter("Inbox", PstSpecialFolderType.Inbox, configurationNames);
            InitSpecialFolderNameParameter("Drafts", PstSpecialFolderType.Drafts, configurationNames);
            InitSpecialFolderNameParameter("Sent Items", PstSpecialFolderType.Sent, configurationNames);
            InitSpecialFolderNameParameter("Deleted Items", PstSpecialFolderType.Deleted, configurationNames);
            InitSpecialFolderNameParameter("Junk E-Mail", PstSpecialFolderType.Junk, configurationNames);
            InitSpecialFolderNameParameter("RSS Feeds", PstSpecialFolderType.Rss, configurationNames);
            InitSpecialFolderNameParameter(RestConstants.Calendar, PstSpecialFolderType.Calendar, configurationNames);
            InitSpecialFolderNameParameter(RestConstants.Contacts, PstSpecialFolderType.Contacts, configurationNames);
            InitSpecialFolderNameParameter(RestConstants.Tasks, PstSpecialFolderType.Tasks, configurationNames);
            InitSpecialFolderNameParameter(RestConstants.Notes, PstSpecialFolderType.Notes, configurationNames);
        }

        public void ProcessPst(string filePath, IUserStatistics statistics)
        {
            try
            {
                statistics.UpdateStatus("Validating staging data", MigrationState.InProgress);

                if (_user.ProcessMail)
                {
                    _logger.Info("Processing Mail");
                    statistics.UpdateStatus("Migrating Mail", MigrationState.InProgress);
                    ProccessMail(filePath, statistics);
                }

                // Mail has already been exported at this point, so these two cases get mail only
                // and skip every other content type.
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.ExchangeOnPremEwsIemDirect &&
                    _user.IsGroupOrPublicFolder())
                {
                    // Group mail and events are processed directly instead of over pst
                    _logger.Info("Skip groups and public folders");
                    return; 
                }

                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.Outlook)
                {
                    // Fast migrate packages are handled by outlook migration
                    _logger.Info("Skip Outlook");
                    return;
                }

                if (_user.ProcessContacts)
                {
                    _logger.Info("Processing Contacts");
                    statistics.UpdateStatus("Migrating Contacts", MigrationState.InProgress);
                    ProcessContacts(filePath, statistics);
                }
                if (_user.ProcessCalendar)
                {
                    _logger.Info("Processing Calendar");
                    statistics.UpdateStatus("Migrating Calendar", MigrationState.InProgress);
                    ProcessCalendar(filePath, statistics);
                }
                if (_user.ProcessTasks)
                {
                    _logger.Info("Processing Tasks");
                    statistics.UpdateStatus("Migrating Tasks", MigrationState.InProgress);
                    ProcessTasks(filePath, statistics);
                }
                // Notes also need an Exchange web services import, in addition to the user flag.
                if (_user.ProcessNotes && _configuration.IsExchangeWsImport())
                {
                    _logger.Info("Processing Notes");
                    statistics.UpdateStatus("Migrating Notes", MigrationState.InProgress);
                    ProcessNotes(filePath, statistics);
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, "Error processing mail", ex.Message);
                // Any failure, including one from a content exporter, is rewrapped so callers see
                // a single ExportException with the original as the inner exception.
                throw new ExportException(string.Format("Failed to process PST file. Error: {0}", ex.Message), ex);
            }
        }

        private void ProccessMail(string filePath, IUserStatistics statistics)
        {
            // Shares the failed-item manager that ProcessAccountFailedItems later reads failed
            // mail from.
            var mail = new PstMailExporter(_configuration, _user, statistics, _monitor, GetFailedItemManager());
            mail.ProcessPst(filePath);

            if (_monitor != null)
            {
                _monitor.ProcessStoredIds(statistics, MessageType.Mail);
            }
        }

        private void ProcessNotes(string filePath, IUserStatistics statistics)
        {
            var notes = new NoteExporter(_configuration, _user, statistics);
            // Each content exporter receives its folder name, item class and item kind from
            // RestConstants.
            notes.ExportPst(filePath, RestConstants.Notes, RestConstants.IpmNote, RestConstants.Note);
            if (_monitor != null)
            {
                _monitor.ProcessNotes(statistics);
            }
        }

        private void ProcessTasks(string filePath, IUserStatistics statistics)
        {
            var taskExporter = new TaskExporter(_configuration, _user, statistics);
            taskExporter.ExportPst(filePath, RestConstants.Tasks, RestConstants.IpmTask, RestConstants.Task);
            if (_monitor != null)
            {
                _monitor.ProcessTasks(statistics);
            }
        }

        private void ProcessContacts(string filePath, IUserStatistics statistics)
        {
            var contactsExporter = new ContactExporter(_configuration, _user, statistics);
            contactsExporter.ExportPst(filePath, RestConstants.Contacts, RestConstants.IpmContact, RestConstants.Contact);
            if (_monitor != null)
            {
                _monitor.ProcessContacts(statistics, false);
            }
        }

        private void ProcessCalendar(string filePath, IUserStatistics statistics)
        {
            var calendarExporter = new AppointmentExporter(_configuration, _user, statistics);
            calendarExporter.ExportPst(filePath, RestConstants.Calendar, RestConstants.IpmAppointment, RestConstants.Event);
            if (_monitor != null)
            {
                _monitor.ProcessCalendar(statistics);
            }
        }

        /// <summary>
        /// Add throws if the same default name is registered twice in one dictionary, so each name
        /// is passed only once.
        /// </summary>
        static void InitSpecialFolderNameParameter(string name, PstSpecialFolderType folderType, IList<string> configuredNames)
        {
            var folderName = PstMigrationHelper.GetSpecialFolderName(name, configuredNames, folderType);
            SpecialFolderNames.Add(name, folderName);
        }

        /// <summary>
        /// Empty, so no platform pre-check can stop a PST export.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics) { }

        protected override void ProcessAccountFailedItems(IUserStatistics statistics)
        {
            statistics.UpdateStatus("Processing failed items ids", MigrationState.InProgress);
            
            // Only mail failures are retried here; failed items of other types are not read.
            var failedMail = GetFailedItemManager().GetFailedItems(_configuration, _user.ImportName, MessageType.Mail, _user.ExportName);

            if (failedMail == null || !failedMail.Any())
            {
                _logger.Debug("No failed items ids for user {mailbox}", _user.ImportName);
                return;
            }
            
            ProcessFailedMail(statistics, failedMail);

            if (_monitor != null)
            {
                _monitor.ProcessStoredIds(statistics, MessageType.Mail);
            }
        }

        private void ProcessFailedMail(IUserStatistics statistics, IEnumerable<FailedItemRetry> failedMail)
        {
            var pstFiles = new HashSet<string>();
            foreach (var failedItem in failedMail)
            {
                // Items without a file path add no file. The set holds each PST path once, even
                // when many items share it.
                if (failedItem.SourceIds.TryGetValue(PSTFailedItemHelper.PSTIDs.FILE_PATH, out var file))
                {
                    pstFiles.Add(file);
                }
            }

            // One exporter is reused for every file.
            var mail = new PstMailExporter(_configuration, _user, statistics, _monitor, GetFailedItemManager());
            foreach (var pstFile in pstFiles)
            {
                // An item matches when any of its source ids equals the path, not only its
                // file-path entry.
                var filteredFailedMail = failedMail.Where(f => f.SourceIds.Values.Any(i => i.Equals(pstFile)));
                mail.ProcessFailedMessages(filteredFailedMail, pstFile);
            }
        }
    }
}
