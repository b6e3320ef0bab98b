/*
 * Exports the messages in a GroupWise account's trash into the migration, one entry at a time.
 * ProcessTrash walks the trash collection and reads each entry's message and original folder.
 * ProcessTrashItem builds the folder name and passes both to ProcessMessage. ProcessMessage
 * filters the item, checks it against the shared exportedIds set and the already-migrated records,
 * and only then runs a GroupWiseItemExporter. Errors are caught at each level, so one bad entry is
 * logged or recorded without stopping the rest of the trash.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using Interop.GroupwareTypeLibrary;
using System;

namespace MelveVia.Migrate.Migration.GroupWise
{
    internal class GroupWiseTrash
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("GroupWiseTrash");

        private readonly Account8 _account;
        private readonly Trash _trash;
        private readonly string _userId;
        private readonly UserConfiguration _userConfiguration;
        private readonly IImportMonitor _monitor;
        private readonly Configuration _configuration;

        public GroupWiseTrash(Configuration configuration, Account8 account, UserConfiguration userConfiguration, Trash trash, IImportMonitor monitor)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

            _account = account ?? throw new ArgumentNullException(nameof(account));
            _userConfiguration = userConfiguration ?? throw new ArgumentNullException(nameof(userConfiguration));
            // The import name serves as the user id on every result record and is appended to
            // message ids to make them per user.
            _userId = _userConfiguration.ImportName;

            _trash = trash ?? throw new ArgumentNullException(nameof(trash));
            _monitor = monitor ?? throw new ArgumentNullException(nameof(monitor));

        }

        /// <summary>
        /// exportedIds collects the ids handled so far and is shared with the caller, so a message
        /// met again under the same id is skipped.
        /// </summary>
        public void ProcessTrash(IUserStatistics statistics, ref HybridSet<string> exportedIds)
        {
            try
            {
                _logger.Trace("Processing trash messages");

                statistics.UpdateStatus("Processing Trash...");

                if (_trash.TrashEntries?.Count != 0)
                {
                    // The trash collection is indexed from 1, so the loop runs i = 1 through Count
                    // inclusive; with Count 3 it reads items 1, 2 and 3.
                    for (int i = 1; i < _trash.TrashEntries.Count + 1; i++)
                    {
                        string messageId = string.Empty;

                        try
                        {
                            TrashEntry entry = _trash.TrashEntries.Item(i);

                            // Entries whose message is missing or is not a Message2 are passed
                            // over and no result is recorded for them.
                            if (entry?.Message is Message2 item)
                            {
                                messageId = item.MessageID;
                                _logger.Trace("Processing trash item with id '{MessageId}'", messageId);

                                // GetItemFolder yields null when the folder can't be read, and the
                                // item is then processed with an empty folder name.
                                ProcessTrashItem(statistics, ref exportedIds, item, GetItemFolder(entry));
                            }
                        }
                        catch (Exception ex)
                        {
                            // The per-entry catch keeps the loop going, and the failure is
                            // recorded by position because the message id may not have been read
                            // yet.
                            _logger.Error(ex, "Unable to get trash message at position {Position}", i);

                            ItemResult.SaveMessageError(_configuration, statistics, _userId,  $"Unable to get trash message at position {i}", ex);

                        }
                    }
                }
                else
                {
                    _logger.Info("No trash entries");
                }
            }
            catch (Exception e)
            {
                // Errors raised outside the per-entry catch are only logged and end the pass
                // without an item result.
                _logger.Error(e, "Error processing trash items");
            }
        }

        private Folder6 GetItemFolder(TrashEntry entry)
        {
            Folder6 item = null;

            try
            {
                // `as` gives null for a folder of another type, and a COM error while reading the
                // property is logged as a warning and also yields null.
                item = entry.Folder as Folder6; 
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Error access folder of trash entry");
            }

            return item;
        }

        private void ProcessTrashItem(IUserStatistics statistics, ref HybridSet<string> exportedIds, Message2 item, Folder6 parentFolder)
        {
            try
            {
                // These flags only fill GetFullName's ref parameters, and their values are not
                // used here.
                bool wasIPM = false, isTrash = false, isSent = false;

                string root = _account.MailBox.Name;

                string folderFullName = parentFolder == null ? string.Empty : GroupWiseFolder.GetFullName(_configuration, parentFolder, root, ref wasIPM, ref isTrash, ref isSent);


                ProcessMessage(statistics, exportedIds, item, parentFolder, folderFullName);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private void ProcessMessage(IUserStatistics statistics, HybridSet<string> exportedIds, Message2 message, Folder6 parentFolder, string folderFullName)
        {
            // The helper returns the literal "Unknown" when no id can be read, and the check
            // further down tests for it.
            string messageId = GroupWiseItemExporter.GetMessageID(message);

            _logger.Debug("Starting to process message with ID: {MessageId}, Creation Date: {CreationDate}, Delivered Date: {DeliveredDate}, Sender: {Sender}, Subject: {Subject}, Message Class: {MessageClass}"
                , messageId
                , GroupWiseItemExporter.GetMessageCreationDate(message)
                , GroupWiseItemExporter.GetMessageDeliveredDate(message)
                , GroupWiseItemExporter.GetMessageSender(message)
                , GroupWiseItemExporter.GetMessageSubject(message)
                , GroupWiseItemExporter.GetMessageClassName(message)
                );

            // Counts the failure against the item's type, saves the item result as a failure and
            // then pauses one second. Unless the error is a NullReferenceException, the account's
            // last error text is appended. For example, "Call failed" with last error "E1" becomes
            // "Call failed Code: E1", and an empty last error leaves the text unchanged.
            void ProcessError(GroupWiseItemExporter itemExporter, ItemResultExport itemResult, Exception ex)
            {
                if (itemExporter.MessageType == Core.MessageType.Email)
                {
                    statistics.EmailExportFailure++;
                }
                else if (itemExporter.MessageType == Core.MessageType.Appointment)
                {
                    statistics.AppointmentExportFailure++;
                }
                else if (itemExporter.MessageType == Core.MessageType.Task)
                {
                    statistics.TaskExportFailure++;
                }

                string failureReason = ex.Message;

                if (!(ex is NullReferenceException))
                {
                    string lastError = GetLastError();

                    if (!string.IsNullOrEmpty(lastError))
                    {
                        failureReason = $"{failureReason} Code: {lastError}";
                    }
                }
                
                ItemExporterBase.SaveItemError(itemResult, messageId, itemExporter.MessageType, ItemResult.RESULT_FAILURE, failureReason, ex);
                System.Threading.Thread.Sleep(1000);
            }

            if (messageId.Equals("Unknown"))
            {
                _logger.Warn("Unable to obtain message ID, cannot process item ");
                return;
            }

            MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, message.MessageID);

            // From here on the id is scoped to the user, so id "A1" for user "user1" becomes
            // "A1_user1". Every check and result below uses this form.
            messageId = $"{messageId}_{_userId}";


            // Check if mail filter checking is enabled and whether its before start date, if so skip
            if (!MailFilter.CheckMailDateIsInRange(_configuration, messageId, message.Subject?.PlainText, message.CreationDate))
            {
                return;
            }

            // Folder-level and message-level rules can exclude the item, and skipping here records
            // no result.
            if (!GroupwiseHelper.CanProcessMailMessage(_configuration, parentFolder, message, _logger))
            {
                return;
            }

            // A false return from Add means the id is already in the set, so the first occurrence
            // wins. The id is added before the skip-list, history and destination checks, so an
            // item skipped by those checks is still marked as seen.
            if (!exportedIds.Add(messageId))
            {
                _logger.Debug("Message already processed, skipping: {MessageId}", messageId);
                return;
            }

            FolderTypeConstants objType = parentFolder?.ObjType ?? default(FolderTypeConstants);

            // The using block disposes the exporter on every early return and after caught errors.
            using (GroupWiseItemExporter itemExporter = new GroupWiseItemExporter(_configuration, message, messageId, folderFullName, _userConfiguration, objType, false, false, false))
            {
                // The skip list is consulted only when automatic restart is enabled, and the
                // reason stored for the id is reused in the result.
                if (_configuration.AutoRestartCrashedUsers && UserExporterBase.SkipsIds.ContainsKey(messageId))
                {
                    _logger.Debug("Item with id '{MessageId}' already previously fatally failed, skipping", messageId);

                    ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, messageId, _userId, itemExporter.MessageType, true, false, UserExporterBase.SkipsIds[messageId]);
                    return;
                }

                // An item with a recorded history result is reported as already migrated instead
                // of being exported again.
                if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, messageId))
                {
                    _logger.Debug("Item with id '{MessageId}' has already been migrated, skipping", messageId);

                    ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, messageId, _userId, itemExporter.MessageType, true, true, "Already Migrated");

                    return;
                }

                if (_monitor.HadDestinationItem(MessageType.Email, messageId))
                {
                    _logger.Debug("Item with Id '{Id}' has already been migrated as identified by destination matched ID, skipping", messageId);

                    ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, messageId, _userConfiguration.ImportName, itemExporter.MessageType, true, true, "Already Exists");

                    return;
                }

                // The result is created before the export so that ProcessError can save a failure
                // against it.
                ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(_configuration, messageId, _userId, itemExporter.MessageType);
                itemResult.Details = $"Date: {message.CreationDate}, Subject: {message.Subject?.PlainText}";

                try
                {
                    // saved starts true and is cleared only when ProcessMailMessage or Save
                    // returns false; in that case neither the result nor the success counter is
                    // written. An item the exporter reports as already processed keeps saved true
                    // and is recorded with the exists code.
                    bool saved = true;

                    // Only email is exported here, so other types, and users with ProcessMail off,
                    // leave the result unsaved.
                    if (itemExporter.MessageType == Core.MessageType.Email)
                    {
                        if (_userConfiguration.ProcessMail)
                        {
                            if (!itemExporter.ItemHasBeenProcessed(_userId))
                            {
                                if (itemExporter.ProcessMailMessage(statistics))
                                {
                                    if (!itemExporter.Save())
                                    {
                                        saved = false;
                                    }
                                }
                                else
                                {
                                    saved = false;
                                }
                            }
                            else
                            {
                                itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                                itemResult.Reason = "Email already exists";
                            }

                            if (saved)
                            {
                                itemResult.Save(true);

                                statistics.EmailExportSuccess++;

                                // if we are checking successes, raise event
                                if (_monitor != null)
                                {
                                    _monitor.CheckImport(messageId, itemExporter.OriginalSize, statistics, Core.MessageType.Email);
                                }
                            }
                        }
                    }
                }
                catch (OutOfMemoryException ex)
                {
                    _logger.Error(ex, "ProcessMessage error");

                    // The exporter's email message is disposed before the failure is recorded, so
                    // its memory is released first.
                    if (itemExporter?.EmailMessage != null)
                    {
                        itemExporter.EmailMessage.Dispose();
                    }

                    ProcessError(itemExporter, itemResult, ex);
                }
                catch (Exception ex)
                {
                    ProcessError(itemExporter, itemResult, ex);
                }
            }
        }

        /// <summary>
        /// Reads the account's last error description for failure messages. If reading the property
        /// throws, an empty string is returned, and ProcessError treats that as having no code.
        /// </summary>
        private string GetLastError()
        {
            try
            {
                return _account.get_AccountProperty(AccountPropertiesConstants.aeLastErrorDescription);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
