/*
 * Export side of a test platform that makes up mail, contacts, calendar, tasks and documents
 * instead of reading a real source. ProcessAccount builds one DummyDataGenerator per run, then
 * walks the enabled categories in a fixed order, saving each generated item and recording a result
 * and statistics for it. After each category, the optional monitor is told to process what was
 * just stored. Mail goes through extra steps: duplicate ids, the date filter and earlier history
 * are all checked before a per-message UserMessageExporter runs. Documents also get a stream
 * getter on the monitor, so it can read generated file content.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.DummyPlatform
{
    public class DummyArchiveUserExporter : UserExporterBase
    {
        /// <summary>
        /// Ids already seen by this exporter instance, used to skip duplicate generated mails; it
        /// lives as long as the instance, not one account run.
        /// </summary>
        readonly HybridSet<string> messageIdSet;
        int exportedMessagesCount;
        DummyDataGenerator dummyDataGenerator;

        public DummyArchiveUserExporter(Configuration configuration)
            :base(configuration)
        {
            // Assigns the logger field used by the base and by every method below.
            _logger = LogManager.GetLogger(nameof(DummyArchiveUserExporter));
            messageIdSet= new HybridSet<string>(false);
        }

        //*********************************************************************//
        protected override void ProcessAccountFailedItems(IUserStatistics statistics)
        {
            // Retrying failed items is not offered for this platform.
            ProcessFailedItemsNotSupported();
        }
        //*********************************************************************//
        protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
        {
        }
        //*********************************************************************//
        protected override void ProcessAccount(IUserStatistics statistics)
        {
            try
            {
                // Created first because every Process and Export method below reads
                // dummyDataGenerator; a new one is made on each call.
                dummyDataGenerator = new DummyDataGenerator(_configuration, _user);

                _logger.Info("Generating dummy data...");
                // Other object types generate nothing and the method returns without work.
                if (_user.ObjectType == UserType.MAIL || _user.ObjectType == UserType.DEFAULT)
                {
                    // Each category runs only when enabled, and its monitor step runs right after
                    // its items are saved, so the monitor sees that category's results.
                    if (_user.ProcessMail) { ExportMail(_user, statistics); if (_monitor != null) { _monitor.ProcessStoredIds(statistics, MessageType.MAIL); } }
                    if (_user.ProcessContacts) { ProcessContacts(_user, statistics); if (_monitor != null) { _monitor.ProcessContacts(statistics, false); } }
                    if (_user.ProcessCalendar) { ProcessCalendar(_user, statistics); if (_monitor != null) { _monitor.ProcessCalendar(statistics); } }
                    if (_user.ProcessTasks) { ProcessTasks(_user, statistics); if (_monitor != null) { _monitor.ProcessTasks(statistics); } }
                    if (_user.ProcessDocuments)
                    {
                        // The stream getter is set only when a monitor is configured, as in the
                        // other branches.
                        if (_monitor != null) { _monitor.SourceStreamGetter = new DisposableStreamGetter(GetGeneratedStream); }
                        ProcessDocuments(_user, statistics);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed processing documents from account: {0}", e.Message);
                // Rethrows with the original stack after logging, so the caller still sees the
                // failure.
                throw;
            }
        }
        //*********************************************************************//
        private void ProcessCalendar(UserConfiguration user, IUserStatistics statistics)
        {
            statistics.Status = "Process Calendar";

            var calendar = new InternalCalendar(_configuration, user.ImportName) {
                UserId = user.ImportName,
                Id = _user.ImportName + "@dummyCalendar." + _configuration.ImportDomain, 
                Name = InternalCalendar.MAIN_CALENDAR
            };
            // The calendar is saved before any appointment is generated and saved.
            calendar.Save();

            foreach (var appointment in dummyDataGenerator.GenerateAppointments())
            {
                appointment.Save();
                statistics.AppointmentExportSuccess++;
                ItemResult.SaveGenericResult(statistics, new ItemResultExport(_configuration, appointment.Id), appointment.Id, user.ImportName, MessageType.CALENDAR, "Exported item with title: " + appointment.Title, null, ItemResult.RESULT_SUCCESS);
            }
        }
        //*********************************************************************//
        private void ProcessContacts(UserConfiguration user, IUserStatistics statistics)
        {
            statistics.Status = "Process Contacts";
            var addressBook = new InternalAddressBook(_configuration, user.ImportName) {Name = "main"};

            // Creates the "main" address book only when it is missing, so a second run reuses it.
            if (!addressBook.Exists())
            {
                addressBook.Save();
            }

            foreach (var contact in dummyDataGenerator.GenerateContacts())
            {
                contact.Save();
                statistics.ContactExportSuccess++;
                ItemResult.SaveGenericResult(statistics, new ItemResultExport(_configuration, contact.Id), contact.Id, user.ImportName, MessageType.CONTACT, "Exported item with title: " + contact.Title, null, ItemResult.RESULT_SUCCESS);
            }
        }
        //*********************************************************************//
        private void ProcessTasks(UserConfiguration user, IUserStatistics statistics)
        {
            statistics.Status = "Process tasks";
            foreach (var task in dummyDataGenerator.GenerateTasks())
            {
                task.Save();
                statistics.TaskExportSuccess++;

                ItemResult.SaveGenericResult(statistics, new ItemResultExport(_configuration, task.Id), task.Id, user.ImportName, MessageType.TASK, "Exported item with title: " + task.Title, null, ItemResult.RESULT_SUCCESS);
            }
        }
        //*********************************************************************//
        private void ProcessDocuments(UserConfiguration user, IUserStatistics statistics)
        {
            statistics.Status = "Process Documents";

            foreach (var document in dummyDataGenerator.GenerateDocuments())
            {
                document.Save();
                // Folders and files are counted apart; only files add their FileSize to the
                // exported size.
                if (document.IsFolder)
                {
                    statistics.DocumentFolderExportSuccess++;
                }
                else
                {
                    statistics.DocumentExportSuccess++;
                    statistics.IncrementSizeExported(document.FileSize);
                }
                // The result type follows IsFolder, so folders are reported as DOCUMENT_FOLDER and
                // files as DOCUMENT.
                ItemResult.SaveGenericResult(statistics, new ItemResultExport(_configuration, document.Id), document.Id, user.ImportName, document.IsFolder ? MessageType.DOCUMENT_FOLDER : MessageType.DOCUMENT, "Exported item name: " + document.Title, null, ItemResult.RESULT_SUCCESS);

                if (_monitor != null)
                {
                    _monitor.ProcessDocument(document.Id, statistics, document.IsFolder);
                }
            }
        }
        //*********************************************************************//
        internal void ExportMail(UserConfiguration user, IUserStatistics statistics)
        {
            statistics.Status = "Preparing mail messages";

            foreach (var mail in GenerateAllMessages())
            {
                // Each mail gets a message id, but the dedup key below comes from its Outlook item
                // id header.
                mail.MessageId = MessageIdHelper.AutoGenerateId(mail);
                var id = mail.GetHeaderField(ATTAG.X_OUTLOOK_ITEM_ID);
                // The key is the item id, then "_", then the import name, for example "abc" and
                // "user1" give "abc_user1".
                id = id + "_" + _user.ImportName;

                // Add returns false for a key seen before on this instance, so the repeat is
                // skipped with no result or statistics.
                if (!messageIdSet.Add(id))
                {
                    _logger.Debug("Email is a duplicate : {0}. Skipping this email...", id);
                    continue;
                }

                mail.Id = id;

                // Mails outside the configured date range are dropped silently, without a result
                // or statistics.
                if (!MailFilter.CheckMailDateIsInRange(_configuration, mail.Id, mail.Subject, mail.EmailDate))
                {
                    continue;
                }

                // A mail that the history says was already migrated gets an already-migrated
                // result and is not exported again.
                if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _user.ImportName, id))
                {
                    _logger.Debug("Email already migrated, id : {0}", id);
                    ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, id, _user.ImportName, MessageType.MAIL, true, true, "Email already migrated");
                    continue;
                }

                _logger.Debug("Setting Export result...");
                var importResult = new ItemResultExport(_configuration, _user.ImportName) { UserId = _user.ImportName, Details = $"Email date: {mail.EmailDate} Subject: {mail.Subject}", DetailedType = MessageType.MAIL.ToString() };

                try
                {
                    _logger.Debug("Setting item Id to Export result...{0}", id);
                    importResult.Id = id;

                    // Stays true unless ProcessItem or Save reports false; in those cases nothing
                    // is saved or counted, not even as a failure.
                    bool continueExport = true;
                    using (var executor = new UserMessageExporter(_configuration, _user, id, MessageType.MAIL))
                    {
                        // If the executor finds the item already processed, it skips ProcessItem
                        // and Save but still counts as a success, with code RESULT_SUCCESS_EXISTS.
                        if (!executor.ItemHasBeenProcessed(_user.ImportName))
                        {
                            if (executor.ProcessItem(mail, statistics))
                            {
                                if (executor.Save())
                                {
                                    exportedMessagesCount++;
                                }
                                else
                                {
                                    continueExport = false;
                                }
                            }
                            else
                            {
                                continueExport = false;
                            }
                        }
                        else
                        {
                            importResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                            importResult.Reason = "[DUMMY] Email already has been imported, skipping";
                        }

                        if (continueExport)
                        {
                            importResult.Save(true);
                            statistics.EmailExportSuccess++;
                            if (_monitor != null)
                            {
                                // Reads executor.OriginalSize while the using block still holds
                                // the executor, before it is disposed.
                                _monitor.CheckImport(id, executor.OriginalSize, statistics, MessageType.MAIL);
                            }
                        }
                    }
                }
                catch (ImportThreadException)
                {
                    // Thread-level failures are passed up and stop the whole loop, unlike other
                    // errors below.
                    throw;
                }
                catch (Exception e)
                {
                    //Update failure statistics
                    statistics.EmailExportFailure++;
                    // Any other exception marks only this mail as failed and records the error,
                    // and the loop moves on to the next mail.
                    ItemExporterBase.SaveItemError(importResult, id, MessageType.MAIL, e, null);
                }
            }
        }
        //*********************************************************************//
        private IEnumerable<IInternalMailMessage> GenerateAllMessages()
        {
            // The configuration chooses between generating mails inside folders or without
            // folders.
            if (_configuration.DummyEmailGenerateFolders)
            {
                return dummyDataGenerator.GenerateEmails();
            }
            return dummyDataGenerator.GenerateEmailsWithoutFolders();
        }

        //*********************************************************************//
        private IDisposableSourceStream GetGeneratedStream(DisposableStreamGetterOptions options)
        {
            // Ignores options and gives SourceStream the generator's GetFileStream method, not an
            // open stream.
            return new SourceStream(dummyDataGenerator.GetFileStream);
        }
    }
}
