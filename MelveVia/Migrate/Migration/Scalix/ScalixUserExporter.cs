/*
 * Exports Scalix user data through UserExporterBase, using the configuration, logger, current user
 * and monitor that the class reads but does not declare here. TestConnection stores the user and
 * then sends a ping to that user's toolkit path, logging in as the configured Scalix user on
 * behalf of the user's export name. ProcessAccount returns at once, and failed-item processing is
 * reported as not supported. Each Migrate method sets a status, checks the stop flag before every
 * folder and builds a new ScalixFolderExporter per folder that shares one HybridSet. It flushes
 * memory after folders and clears the set in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MelveVia.Migrate.Common;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using NLog;
using Localization = ObbeNo.Localization;

namespace MelveVia.Migrate.Migration.Scalix
{
    /// <summary>
    /// The Scalix-specific behaviour is in the overrides, TestConnection and the private helpers;
    /// processing a user goes through the base class.
    /// </summary>
    public class ScalixUserExporter : UserExporterBase
    {
        private string _userExportName;


        /// <summary>
        /// Runs once, before the type is first used, and points _logger at the logger named
        /// UserExporter.
        /// </summary>
        static ScalixUserExporter()
        {
            _logger = LogManager.GetLogger("UserExporter");
        }


        /// <summary>
        /// Only hands the configuration to the base constructor; nothing Scalix-specific is set up
        /// here.
        /// </summary>
        public ScalixUserExporter(Configuration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Build API username for Scalix authentication
        /// </summary>
        internal static string BuildApiUsername(Configuration m_configuration, UserConfiguration user)
        {
            // Uses the export name of the user whose mailbox is being read.
            return m_configuration.ScalixUsername + ":SMTP:" + user.ExportName;
        }

        /// <summary>
        /// Failed-item retries are not done for Scalix; the call goes to the base helper for
        /// unsupported processing.
        /// </summary>
        protected override void ProcessAccountFailedItems(IUserStatistics statistics)
        {
            ProcessFailedItemsNotSupported();
        }

        protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
        {
            // Scalix platform migration - no specific platform check required
        }

        /// <summary>
        /// Adds no behaviour; the call returns whatever base.Process returns for the user.
        /// </summary>
        public override ResultStatus Process(UserConfiguration user) => base.Process(user);

        /// <summary>
        /// Tests the connection to the user's mailbox using the provided configuration.
        /// </summary>
        /// <param name="user">The user configuration containing connection credentials and export information.</param>
        public void TestConnection(UserConfiguration user)
        {
            // _user must be set before GetDefaultUrl runs, because the URL includes its
            // ExportName; the value stays set after the call returns.
            _user = user;

            // The ping goes to the user's own toolkit path and logs in as the configured user on
            // behalf of the export name.
            new WebRequestHelper(_configuration).MakeGetRequest(GetDefaultUrl() + "/user-details", "ping", BuildApiUsername(_configuration, _user), _configuration.ScalixPassword, true, 3, null);
        }


        /// <summary>
        /// Gets the default toolkit URL for the current user
        /// </summary>
        private string GetDefaultUrl()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append((_configuration.ScalixConnectionProtocol == ConnectionProtocol.HTTP) ? "http:" : "https:");
            sb.Append("//");
            sb.Append(_configuration.ScalixServerAddress);
            sb.Append(":");
            sb.Append(_configuration.ScalixServerPort.ToString());
            sb.Append("/toolkit/");
            // Needs _user set first; TestConnection assigns it before this is called.
            sb.Append(_user.ExportName);
            sb.Append("/scalix-toolkit");
            return sb.ToString();
        }

        /// <summary>
        /// Returning here means no folder export runs for the account through this override.
        /// </summary>
        protected override void ProcessAccount(IUserStatistics statistics)
        {
            return;
        }

        /// <summary>
        /// Exports the mail folders that pass CheckFolder with ExportMailFolder, and only this path
        /// gives the monitor to the folder exporters. The stored ids are then processed as user
        /// rules.
        /// </summary>
        private void MigrateGroupToGroup(IEnumerable<MailboxInfo> flds, IUserStatistics userStatistics)
        {
            // The same set is passed by reference to every folder exporter and is cleared when the
            // method ends.
            HybridSet<string> fi = new HybridSet<string>(true);
            userStatistics.UpdateStatus(Localization.Status.ExportAP, MigrationState.InProgress);

            try
            {
                foreach (MailboxInfo f in flds)
                {
                    // The stop flag is checked before each folder, so a stop between folders ends
                    // the loop with an exception that the catch below rethrows.
                    if (Controller.Stop)
                        throw new System.Exception(Localization.Exceptions.ExportProcessStoped);

                    if (CheckFolder(f))
                    {
                        // Folders with an empty source id are logged under a fixed placeholder
                        // name instead of an empty string.
                        _logger.Info(Localization.Exceptions.ExportUserFolders, string.IsNullOrEmpty(f.GetSourceId()) ? Localization.Resources.FolderWithoutName : f.GetSourceId());

                        var handler = new ScalixFolderExporter(_configuration, f, _user, ref fi, _monitor);
                        handler.ExportMailFolder(userStatistics);
                    }

                    // Runs after every folder, including ones the filter skipped.
                    MemoryUtils.FlushMemory(true);
                }

                // Reached only when every folder finished without an exception, and skipped when
                // there is no monitor.
                _monitor?.ProcessStoredIds(userStatistics, MessageType.UserRules, null);
            }
            catch (System.Exception ex)
            {
                // During a stop the error is not logged but is still rethrown.
                if (!Controller.Stop)
                    _logger.Error(ex, Localization.Errors.ExtractAddressParts);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            finally
            {
                fi.Clear();
            }
        }

        /// <summary>
        /// Runs ExportTasks on the first folder without passing it through CheckFolder. An empty
        /// list exports nothing but still sets the status.
        /// </summary>
        private void MigrateGroupMailboxManaged(IEnumerable<MailboxInfo> flds, IUserStatistics userStatistics)
        {
            HybridSet<string> fi = new HybridSet<string>(true);

            // The status is set before the try, so it is updated even if the first stop check
            // throws.
            userStatistics.UpdateStatus(Localization.Status.ExportFL, MigrationState.InProgress);

            try
            {
                foreach (MailboxInfo f in flds)
                {
                    if (Controller.Stop)
                        throw new System.Exception(Localization.Exceptions.ExportProcessStoped);

                    _logger.Info(Localization.Exceptions.ExportUserFolders, string.IsNullOrEmpty(f.GetSourceId()) ? Localization.Resources.FolderWithoutName : f.GetSourceId());

                    var handler = new ScalixFolderExporter(_configuration, f, _user, ref fi, null);
                    handler.ExportTasks(userStatistics);
                    MemoryUtils.FlushMemory(true);
                    // Only the first folder in the list is exported.
                    break;
                }
            }
            catch (System.Exception ex)
            {
                if (!Controller.Stop)
                    _logger.Error(ex, Localization.Errors.GroupToGroupMigration);
                throw;
            }
            finally
            {
                fi.Clear();
            }
        }

        /// <summary>
        /// Exports contacts in two full passes over the list, first with true and then with false.
        /// Every pass builds a new exporter per folder, and the one HybridSet is shared across both
        /// passes.
        /// </summary>
        private void MigrateGroupToMailbox(List<MailboxInfo> flds, IUserStatistics userStatistics)
        {
            HybridSet<string> fi = new HybridSet<string>(true);

            userStatistics.UpdateStatus(Localization.Status.ExportOL, MigrationState.InProgress);

            try
            {
                foreach (MailboxInfo fl in flds)
                {
                    if (Controller.Stop)
                        throw new System.Exception(Localization.Exceptions.ExportProcessStoped);

                    _logger.Info(Localization.Exceptions.ExportUserFolders, string.IsNullOrEmpty(fl.GetSourceId()) ? Localization.Resources.FolderWithoutName : fl.GetSourceId());

                    var handler = new ScalixFolderExporter(_configuration, fl, _user, ref fi, null);
                    // All folders are processed with true first and then again with false, so the
                    // first pass finishes for every folder before the second starts.
                    handler.ExportContacts(userStatistics, true);
                    MemoryUtils.FlushMemory(true);
                }

                // The second pass repeats the stop check and logging, so a stop can end the method
                // after the first pass is complete.
                foreach (MailboxInfo fl in flds)
                {
                    if (Controller.Stop)
                        throw new System.Exception(Localization.Exceptions.ExportProcessStoped);

                    _logger.Info(Localization.Exceptions.ExportUserFolders, string.IsNullOrEmpty(fl.GetSourceId()) ? Localization.Resources.FolderWithoutName : fl.GetSourceId());

                    var handler = new ScalixFolderExporter(_configuration, fl, _user, ref fi, null);
                    handler.ExportContacts(userStatistics, false);
                    MemoryUtils.FlushMemory(true);
                }
            }
            catch (System.Exception ex)
            {
                if (!Controller.Stop)
                    _logger.Error(ex, Localization.Errors.GroupToMailbox);
                throw;
            }
            finally
            {
                fi.Clear();
            }
        }

        /// <summary>
        /// Exports the first main calendar folder. When MigrateAllCalendars is on, it then exports
        /// every folder typed as a plain calendar. CheckFolder is not applied to either pass.
        /// </summary>
        private void MigrateGroupToMailboxManagedItems(List<MailboxInfo> flds, IUserStatistics userStatistics)
        {
            HybridSet<string> fi = new HybridSet<string>(true);

            userStatistics.UpdateStatus(Localization.Status.ExportNRF, MigrationState.InProgress);

            try
            {
                foreach (MailboxInfo f in flds)
                {
                    if (Controller.Stop)
                        throw new System.Exception(Localization.Exceptions.ExportProcessStoped);

                    // Only the first main calendar folder is exported; the loop stops at it.
                    if (f.GetFolderType() == CalendarKind.CalendarMain)
                    {
                        _logger.Info(Localization.Exceptions.ExportUserFolders, string.IsNullOrEmpty(f.GetSourceId()) ? Localization.Resources.FolderWithoutName : f.GetSourceId());
                        var handler = new ScalixFolderExporter(_configuration, f, _user, ref fi, null);
                        handler.ExportCalendarFolder(userStatistics);
                        MemoryUtils.FlushMemory(true);
                        break;
                    }
                }

                //Migrate Calendarfolders
                if (_configuration.MigrateAllCalendars)
                {
                    foreach (MailboxInfo f in flds)
                    {
                        if (Controller.Stop)
                            throw new System.Exception(Localization.Exceptions.ExportProcessStoped);

                        if (f.GetFolderType() == CalendarKind.Calendar)
                        {
                            // Unlike the other logs, this passes the raw source id, so an empty
                            // name is logged as it is.
                            _logger.Info(Localization.Exceptions.ExportUserCalendars, f.GetSourceId());
                            var handler = new ScalixFolderExporter(_configuration, f, _user, ref fi, null);
                            handler.ExportCalendarFolder(userStatistics);
                        }
                        // The flush runs for every folder in the second pass, not only for
                        // exported calendars.
                        MemoryUtils.FlushMemory(true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (!Controller.Stop)
                    _logger.Error(ex, Localization.Errors.VirtualManagedItems);
                throw;
            }
            finally
            {
                fi.Clear();
            }
        }

        /// <summary>
        /// Decides whether a folder is exported by ExportMailFolder. It returns true only from a
        /// matching case, and every break or unlisted mode falls through to the log and false.
        /// </summary>
        private bool CheckFolder(MailboxInfo folder)
        {
            // The same source id is matched against both the excluded and the included lists. For
            // example, a folder named Archive that is in ExcludedFolders is skipped even under
            // AllFolders.
            string folderName = folder.GetSourceId();

            // Exclusion is checked first and wins over every mode, including AllFolders.
            if (_configuration.ExcludedFolders.Contains(folderName))
                return false;

            switch (_configuration.MigrationFolders)
            {
                case MigrationFolders.AllFolders:
                    return true;

                // In this mode only folders named in the included list pass.
                case MigrationFolders.OnlyInboxFolder:
                    if (_configuration.IncludedFolders.Contains(folderName))
                        return true;
                    // A break leaves the switch and goes to the shared debug log and rejection.
                    break;

                // These modes pass folders whose type is not the one in the name; the checks use
                // != as written.
                case MigrationFolders.OnlyInboxFolders:
                    if (folder.GetFolderType() != CalendarKind.InboxMail)
                        return true;
                    break;

                case MigrationFolders.OnlySentitemFolders:
                    if (folder.GetFolderType() != CalendarKind.SentItems)
                        return true;
                    break;

                case MigrationFolders.OnlyInboxandSentFolders:
                    if (folder.GetFolderType() != CalendarKind.SentItems && folder.GetFolderType() != CalendarKind.InboxMail)
                        return true;
                    break;

                // Only inbox and sent-items folders pass here.
                case MigrationFolders.TopLevelInboxandSentFolders:
                    if (folder.GetFolderType() == CalendarKind.InboxMail || folder.GetFolderType() == CalendarKind.SentItems)
                        return true;
                    break;

                case MigrationFolders.AllInboxFolders:
                    if (folder.GetFolderType() == CalendarKind.InboxMail)
                        return true;
                    break;

                case MigrationFolders.AllSentitemFolders:
                    if (folder.GetFolderType() == CalendarKind.SentItems)
                        return true;
                    break;

                case MigrationFolders.ExceptDeleteditemsFolders:
                    if (folder.GetFolderType() != CalendarKind.DeletedItems)
                        return true;
                    break;
            }

            // Every rejection reached through the switch is logged, but folders rejected by the
            // exclusion list return earlier without a log entry.
            _logger.Debug(Localization.Information.ExportIgnoreFolder, string.IsNullOrEmpty(folder.GetSourceId()) ? Localization.Resources.FolderWithoutName : folder.GetSourceId());

            return false;
        }
    }
}
