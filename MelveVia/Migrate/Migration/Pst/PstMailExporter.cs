/*
 * Reads mail out of a PST file and hands each message to an exporter, while tracking per-user
 * statistics, duplicates and failures. ProcessPst first opens the file once to build _folders, a
 * map from PST folder id to FolderInfo that covers the mailbox root, the other top-level folders
 * and their allowed subfolders. It then reopens the file for each mapped folder and reads that
 * folder's items one at a time. ProcessFailedMessages rebuilds the same map and rescans only the
 * folders that held failed messages. Both paths feed non-null items to ProcessItem, which skips
 * any item whose parent id is not in _folders, so the map must be filled first.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using Independentsoft.Email.Mime;
using Independentsoft.Pst;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelveVia.Migrate.Migration.Pst;

public class PstMailExporter
{
    private static readonly Logger Log = LogManager.GetLogger(nameof(PstMailExporter));

    private readonly UserConfiguration _user;
    private readonly IUserStatistics _statistics;
    /// <summary>
    /// Derived message ids already handed to export by this instance. When Add returns false in
    /// ProcessItem, the message is a duplicate and is skipped.
    /// </summary>
    private readonly HybridSet<string> _uploadedMessageIds;
    /// <summary>
    /// Filled by ProcessFolders and null until then. Keys are PST folder ids. ProcessItem uses it
    /// both as a filter (unknown parent means skip) and to look up the folder's type and name.
    /// </summary>
    private Dictionary<long, FolderInfo> _folders;
    /// <summary>
    /// May be null; every use below checks for null first.
    /// </summary>
    private readonly IImportMonitor _monitor;
    private readonly Configuration _configuration;
    private readonly IFailedItemManager _failedItemManager;

    public PstMailExporter(Configuration configuration, UserConfiguration user, IUserStatistics statistics, IImportMonitor monitor, IFailedItemManager failedItemManager)
    {
        _configuration = configuration;
        _user = user;
        _statistics = statistics;
        _uploadedMessageIds = new HybridSet<string>(false);
        _monitor = monitor;
        _failedItemManager = failedItemManager;
    }

    /// <summary>
    /// Any exception escaping here, including one rethrown from item processing, is wrapped in an
    /// ExportException whose message reads as a folder error.
    /// </summary>
    public void ProcessPst(string filePath)
    {
        try
        {
            // This first open only builds the folder map; the file is closed again before any
            // items are read.
            using (var pstFile = new PstFile(filePath, Encoding.GetEncoding(_configuration.PstEncoding)))
            {
                _statistics.UpdateStatus(Status.GettingFolders, MigrationState.ExportInProgress);

                ProcessFolders(pstFile);
            }

            // Iterates every mapped folder, including the root entry added by ProcessFolders. The
            // loop does not change the dictionary, so enumeration stays valid.
            foreach (var folderId in _folders.Keys)
            {
                var folder = _folders[folderId];
                Log.Debug("Processing Folder {0}", folder.Name);

                // Reopen the file to reset the PST file pointer.
                // Otherwise, the file pointer advances continuously from previous messages.
                using (var pstFile = new PstFile(filePath, Encoding.GetEncoding(_configuration.PstEncoding)))
                {
                    _statistics.UpdateStatus(string.Format(Status.ProcessingFolder, folder.Name), MigrationState.ExportInProgress);

                    // A label is saved only for these four folder subtypes and only when
                    // ExplodeLabels is off. It is saved before the folder's items are processed.
                    if (folder.Type.Equals(PstFolderType.InboxMailSub) || folder.Type.Equals(PstFolderType.PersonalMailSub) || folder.Type.Equals(PstFolderType.DeletedItemsSub) || folder.Type.Equals(PstFolderType.SentItemsSub))
                    {
                        if (!_configuration.ExplodeLabels)
                        {
                            var folderLabel = MailMessageFactory.Create();
                            folderLabel.FolderName = folder.Name;
                            folderLabel.IsInbox = folder.Type.Equals(PstFolderType.InboxMailSub);
                            folderLabel.IsSent = folder.Type.Equals(PstFolderType.SentItemsSub);
                            folderLabel.IsTrash = folder.Type.Equals(PstFolderType.DeletedItemsSub);
                            ItemExporterBase.SaveLabelWithArchiveStructure(_configuration, _user, folderLabel, _user.ImportName);
                        }
                    }

                    // The folder is fetched again by id from the freshly opened file, so its item
                    // reads start from this handle.
                    Folder f = pstFile.GetFolder(folderId);
                    ProcessFolder(f, filePath);
                }

                // Memory is flushed after each folder, on top of the flushes every ten items
                // inside ProcessFolder.
                MemoryUtils.FlushMemory(true);
                Log.Debug("Folder {0} completed", _folders[folderId].Name);
            }
        }
        catch (Exception e)
        {
            Log.Debug(e, "ProcessPST (Exception)", e.Message);
            throw new ExportException(string.Format("Get PST Folders error: {0}", e.Message), e);
        }
    }

    /// <summary>
    /// Reads children one index at a time with GetItems(i, i + 1), so a read failure loses only
    /// that index: it is logged, saved as a message error, and the loop moves on. Controller.Stop
    /// ends the whole folder at once. For example, with ChildrenCount 25 there are 25 reads, and
    /// memory is flushed after indexes 0, 10 and 20.
    /// </summary>
    private void ProcessFolder(Folder folder, string filePath)
    {
        for (int i = 0; i < folder.ChildrenCount; i++)
        {
            IList<Item> items;

            try
            {
                items = folder.GetItems(i, i + 1);
            }
            catch (Exception e)
            {
                Log.Warn("ProcessFolder, GetItems exception {0} : Error: {1}", i, e.Message);

                var itemName = string.Format(Status.AnErrorHasOccurred, i, e.Message);
                ItemResult.SaveMessageError(_configuration, _statistics, _user.ImportName, itemName, e, null);

                continue;
            }

            if (items != null)
            {
                for (int j = 0; j < items.Count; j++)
                {
                    if (Controller.Stop)
                    {
                        return;
                    }

                    Item item = items[j];
                    if (item != null)
                    {
                        ProcessItem(item, folder, filePath);
                    }
                }
            }

            if (i % 10 == 0)
                MemoryUtils.FlushMemory(true);
        }
    }

    /// <summary>
    /// Replaces _folders on every call. The mailbox root gets a configured name, an empty
    /// SourceName and type Root, and EnumerateFolders fills in its subtree. Each other folder
    /// directly under Root is then added as PersonalMail under its display name, with no filter
    /// applied, and its subtree is enumerated with PersonalMail as the parent type. Dictionary.Add
    /// throws if an id is already present.
    /// </summary>
    private void ProcessFolders(PstFile pstFile)
    {
        long mailboxRootId = pstFile.MailboxRoot.Id;
        FolderInfo mailbox = new FolderInfo
        {
            Name = PstMigrationHelper.GetRootFolderName(_configuration),
            SourceName = string.Empty,
            Type = PstFolderType.Root
        };
        _folders = new Dictionary<long, FolderInfo>
        {
            { pstFile.MailboxRoot.Id, mailbox }
        };
        EnumerateFolders(pstFile.MailboxRoot, mailbox, mailboxRootId);

        Folder Root = pstFile.Root;
        // The mailbox root also appears under Root, so it is excluded here to avoid registering it
        // twice.
        foreach (Folder folder in Root.GetFolders(false))
        {
            if (folder.Id != mailboxRootId)
            {
                FolderInfo item = new FolderInfo
                {
                    Name = folder.DisplayName,
                    SourceName = folder.DisplayName,
                    Type = PstFolderType.PersonalMail
                };
                _folders.Add(folder.Id, item);
                EnumerateFolders(folder, item, mailboxRootId);
            }
        }
    }

    /// <summary>
    /// Works in two passes. First, each direct child is filtered and, if allowed, registered in
    /// _folders; then the registered children are recursed into. Because a child's name, type and
    /// comparison name are derived from its parent's FolderInfo, parents must be registered before
    /// children. A rejected folder's whole subtree is never visited. Children whose id equals the
    /// mailbox root are skipped, which stops the root being re-entered from another branch.
    /// </summary>
    private void EnumerateFolders(Folder mailbox, FolderInfo parentFolderInfo, long mailboxRootId)
    {
        IList<Folder> folders = mailbox.GetFolders();

        List<Folder> folderList = new List<Folder>(folders.Count);

        foreach (Folder item in folders)
        {
            if (item.Id != mailboxRootId)
            {
                Log.Debug("Processing Folder:DisplayName|ContainerClass|ItemCount - {0} | {1} | {2} ", item.DisplayName, item.ContainerClass, item.ItemCount);

                if (PstMigrationHelper.IsFolderWrapperValid(_configuration, PstFolderExtensions.AsWrapper(item)))
                {
                    string nameForComparison = PstMigrationHelper.GetFolderNameForSourceComparison(_configuration, PstFolderExtensions.AsWrapper(item), parentFolderInfo);
                    PstFolderType type = PstMigrationHelper.GetFolderType(_configuration, PstFolderExtensions.AsWrapper(item), parentFolderInfo.Type);
                    // The type and comparison name computed above decide whether the folder is
                    // migrated at all. Only allowed folders reach the map and the recursion list.
                    if (PstMigrationHelper.AllowFolderMigration(_configuration, nameForComparison, type, parentFolderInfo.Type))
                    {
                        FolderInfo mimeFolder = new FolderInfo
                        {
                            Name = PstMigrationHelper.GetFolderNameForMigraton(_configuration, PstFolderExtensions.AsWrapper(item), parentFolderInfo),
                            SourceName = nameForComparison,
                            Type = type
                        };
                        folderList.Add(item);
                        _folders.Add(item.Id, mimeFolder);
                    }
                }
            }
        }

        foreach (Folder item in folderList)
        {
            if (_folders.ContainsKey(item.Id))
            {
                FolderInfo folderInfo = _folders[item.Id];
                EnumerateFolders(item, folderInfo, mailboxRootId);
            }
        }
    }

    /// <summary>
    /// Processes failed messages by reading them from the PST file and retrying the upload.
    /// </summary>
    /// <param name="failedItems"></param>
    /// <param name="filePath"></param>
    public void ProcessFailedMessages(IEnumerable<FailedItemRetry> failedItems, string filePath)
    {
        // failedItems is enumerated several times (here, in the loop below, and once per message
        // id in the Where), so a lazily built sequence is re-run each time.
        if (!failedItems.Any())
        {
            Log.Debug("ProcessFailedMessages - No failed messages to process.");
            return;
        }

        // Both early returns happen before the PST file is opened.
        if (string.IsNullOrEmpty(filePath))
        {
            Log.Debug("ProcessFailedMessages - No PST file selected.");
            return;
        }

        using PstFile pstFile = new PstFile(filePath, Encoding.GetEncoding(_configuration.PstEncoding));
        // The using declaration keeps the file open until the method ends. The folder map is
        // rebuilt so that ProcessItem's parent check works on this pass too.
        _statistics.UpdateStatus(Status.GettingFolders, MigrationState.ExportInProgress);

        ProcessFolders(pstFile);

        // The HashSet collapses failed items that share a message id, so each message's folder is
        // scanned only once. Items without a MESSAGE_ID source id are logged and ignored.
        HashSet<string> messageIds = new();
        foreach (var failedItem in failedItems)
        {
            if (!failedItem.SourceIds.TryGetValue(PSTFailedItemHelper.PSTIDs.MESSAGE_ID, out var messageId))
            {
                Log.Debug("ProcessFailedMessages - Failed item does not contain {PstMessageId}.", PSTFailedItemHelper.PSTIDs.MESSAGE_ID);
                continue;
            }

            messageIds.Add(messageId);
        }

        foreach (var messageId in messageIds)
        {
            // This matches on any source id value equal to the message id, not only the MESSAGE_ID
            // entry.
            var messageFailedItems = failedItems.Where(item => item.SourceIds.Values.Any(sourceId => sourceId.Equals(messageId)));

            // Picks the first folder id, in key order, whose string form appears among any
            // matching item's source id values. For example, with keys 100 and 205 and an item
            // whose values are {"m1", "205", path}, the result is "205". If nothing matches, the
            // result is null, and the next method rejects it.
            var parentFolderId = _folders.Keys.Select(id => id.ToString()).FirstOrDefault(id => messageFailedItems.Any(item => item.SourceIds.Values.Contains(id)));

            ProcessFailedMessagesInFolder(messageFailedItems, pstFile, filePath, parentFolderId);
        }
    }
        
    /// <summary>
    /// Rescans one folder in child-index order, using the same one-item reads and error recording
    /// as ProcessFolder. Matched items go through the full ProcessItem, so the duplicate, date,
    /// history and destination checks still apply on a retry.
    /// </summary>
    private void ProcessFailedMessagesInFolder(IEnumerable<FailedItemRetry> messageFailedItems, PstFile pstFile, string filePath, string parentFolderId)
    {
        // A null or non-numeric folder id fails TryParse and ends the retry for this message.
        if (!long.TryParse(parentFolderId, out long parentFolderIdLong))
        {
            Log.Debug("ProcessFailedMBOXMessages - Parent folder ID {parentFolderId} is not a valid long.", parentFolderId);
            return;
        }

        // Find the folder that was the parent of the messages that failed.
        var messageParentFolder = pstFile.GetFolder(parentFolderIdLong);
        if (messageParentFolder == null || messageParentFolder.ItemCount == 0)
        {
            Log.Debug("ProcessFailedMBOXMessages - Parent folder {parentFolderId} is null or contains no messages.", parentFolderIdLong);
            return;
        }
        // This counts only the failed items that belong to this message id.
        var failedItemCount = messageFailedItems.Count();
        var failedCountHit = 0;

        for (int i = 0; i < messageParentFolder.ChildrenCount; i++)
        {
            IList<Item> items;
            try
            {
                items = messageParentFolder.GetItems(i, i + 1);
            }
            catch (Exception e)
            {
                Log.Warn("ProcessFolder, GetItems exception {0} : Error: {1}", i, e.Message);

                var itemName = string.Format(Status.AnErrorHasOccurred, i, e.Message);
                ItemResult.SaveMessageError(_configuration, _statistics, _user.ImportName, itemName, e, null);

                continue;
            }

            if (items != null)
            {
                for (int j = 0; j < items.Count; j++)
                {
                    if (Controller.Stop)
                    {
                        return;
                    }

                    Log.Trace("ProcessFailedMBOXMessagesInFolder - InternetMessageId - {InternetMessageId}, ItemId - {ItemId}, FolderId - {FolderId}", items[j]?.Id, messageParentFolder.Id);
                    Item item = items[j];
                    // The match compares the item's raw InternetMessageId against all source id
                    // values of this message's failed items. For example, with 3 failed items
                    // matched at indexes 4, 9 and 17, the scan stops after index 17.
                    if (item != null && messageFailedItems.Any(item => item.SourceIds.Values.Any(sourceId => sourceId.Equals(items[j].InternetMessageId))))
                    {
                        ProcessItem(item, messageParentFolder, filePath);
                        failedCountHit++;
                    }
                }
            }

            if (i % 10 == 0)
            {
                MemoryUtils.FlushMemory(true);
            }

            // The counter goes up once per matched item, not once per child index, so the scan
            // stops after as many matches as there are failed items.
            if (failedCountHit >= failedItemCount)
                break;
        }
    }

    /// <summary>
    /// Process the item in the PST file.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="parentFolder"></param>
    /// <param name="filePath"></param>
    private void ProcessItem(Item item, Folder parentFolder, string filePath)
    {
        // The cheap checks come first: hidden, system, ItemIsValid, then parent folder in the map.
        // Items rejected here are not loaded as MSG and leave no item result.
        Log.Debug("ItemInternetMessageId");

        if (item.IsHidden)
        {
            Log.Debug("Item ignored - Is hidden");
            return;
        }

        if (item.IsSystem)
        {
            Log.Debug("Item ignored - System message"); return;
        }

        if (!PstMigrationHelper.ItemIsValid(item, _configuration))
        {
            Log.Debug("Item ignored - ItemIsValid false. MessageClass: {0}", item.MessageClass ?? "NULL");
            return;
        }

        if (!_folders.ContainsKey(item.ParentId))
        {
            Log.Debug("Item ignored - Folder ignored: {0}", item.ParentId);
            return;
        }

        // Memory availability is checked only for items that passed every filter, just before the
        // MSG file is loaded.
        MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, Log, "ProcessItem");

        Log.Debug("ItemInternetMessageId: {0} Subject: {1}", item.InternetMessageId, item.Subject);

        // The item result starts with an error-style id plus a fresh GUID and a .txt extension.
        // This gives any failure that happens before the real id is known a unique name.
        ItemResultExport itemResult = new ItemResultExport(_configuration, _user.ImportName)
        {
            Id = Status.AnErrorHasOccurred + Guid.NewGuid() + FileExtension.TXT,
            UserId = _user.ImportName,
            DetailedType = MessageType.Mail.ToString()
        };

        // Declared outside the try so the catch block can pass it on; it is still null if loading
        // or converting fails.
        string newMessageId = null;
        try
        {
            // Purview strings are converted on the MSG object before the MIME conversion, so the
            // converted text carries into the MIME message.
            Independentsoft.Msg.Message msgMessage = item.GetMessageFile();

            // Ignore certain message stuff, to mask different characters in purview system.
            if (ContainsPurviewString(msgMessage))
            {
                Log.Debug("ProcessItem - Ignoring message.");
                PurviewStringConvertor.ConvertMessageStrings(msgMessage);
            }

            Independentsoft.Email.Mime.Message message = MsgUtil.ConvertToMime(msgMessage);
            // The MIME message id is always overwritten with the MSG internet message id, which
            // may be null.
            message.MessageID = msgMessage.InternetMessageId;

            itemResult.Details = string.Format(Status.ProcessingMessage, message.Date, message.Subject);

            newMessageId = message.MessageID;
            // A message counts as a draft when its folder type is Draft or when it has no date
            // (DateTime.MinValue).
            bool isDraft = _folders[item.ParentId].Type.Equals(PstFolderType.Draft) || message.Date.Equals(DateTime.MinValue);

            // Derives the tracking id. For source id "<a@b>", ImportName "u1" and ParentId 42:
            // with PstAllowDuplicateMessages the id is "<a@b>_42_u1", otherwise it is "<a@b>_u1".
            // A missing id is generated only when auto-generation is on, or for an allowed draft;
            // otherwise the throw is caught below and counted as a failure.
            if (newMessageId == null)
            {
                if (_configuration.PstAutoGenMissingMessageIds || (isDraft && _configuration.PstAllowDrafts))
                {
                    // Only newMessageId gets the user suffix below; the MIME header carries
                    // temporaryId alone.
                    string temporaryId = string.Format(Status.AutoGeneratedId, StringUtil.MD5(Convert.ToString(msgMessage.GetHashCode()), true));

                    Log.Debug("ProcessItem - Message does not have an ID. Generating an ID for the message. ID: {0}", temporaryId);

                    message.MessageID = temporaryId;

                    // Sets the message ID to a combination of the auto generated ID + source email address to handle
                    // possibility of the same message being in multiple user PSTs.
                    newMessageId = temporaryId + "_" + _user.ImportName;
                }
                else
                {
                    itemResult.Id = Status.AnErrorHasOccurred + Guid.NewGuid() + FileExtension.TXT;
                    throw new ExportException(Status.FoundMailWithoutMessageId);
                }
            }
            else if (_configuration.PstAllowDuplicateMessages)
            {
                newMessageId = newMessageId + "_" + item.ParentId + "_" + _user.ImportName;
            }
            else
            {
                // As message-ids can be duplicated across different mailboxes, ensure the message is unique per user.
                newMessageId = newMessageId + "_" + _user.ImportName;
            }

            // Fix message-id that is stupidly long so SQL doesnt yell at us.
            if (newMessageId.Length > 1024)
            {
                Log.Error("ProcessItem - New message ID is over 1024 chars: {0}", newMessageId);
                itemResult.Id = newMessageId.Substring(0, 300) + "_failed_id" + FileExtension.TXT;
                throw new ExportException($"New Message ID is over 1024 chars: Length: {newMessageId.Length}");
            }

            Log.Debug("ProcessItem - New Message ID: {0}", newMessageId);
            itemResult.Id = newMessageId;

            // The retry record is built before any skip check. It holds the derived id, this
            // folder's id string and the file path; ProcessFailedMessages later looks for that
            // folder id string among the source id values.
            itemResult.FailedItem = _failedItemManager.CreateFailedItemRetry(_configuration, itemResult.UserId, newMessageId, MessageType.Mail, PSTFailedItemHelper.CreateFailedMailItemDictionary(newMessageId, parentFolder.Id.ToString(), filePath), _statistics.UserExportName);

            // The id is added to the set before the date and history checks, so a later copy of a
            // message that was skipped for its date is also skipped here.
            if (!_uploadedMessageIds.Add(newMessageId))
            {
                // Dedup messages that are duplicated across mailboxes
                Log.Debug("ProcessItem - Message ID has already been uploaded. Skipping message. {NewMessageId}", newMessageId);
                return;
            }

            // Undated drafts take their creation time, so the date-range check below judges them
            // by that time.
            if (_configuration.PstAllowDrafts && message.Date.Equals(DateTime.MinValue))
            {
                message.Date = msgMessage.CreationTime;
            }

            // Out-of-range messages return without any success or failure being counted here.
            if (MailFilter.CheckMailDateIsInRange(_configuration, newMessageId, message.Subject, message.Date) == false)
            {
                return;
            }

            // Check the history if we migrated this before
            IMigrationHistoryWorkerManager worker = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
            // Both this check and the destination check below record an already-migrated result
            // and stop, so neither path exports again.
            if (worker.HadHistoryResult(_configuration, _user.ImportName, newMessageId))
            {
                Log.Debug("ProcessItem - MessageID {0} has already been migrated to destination", newMessageId);
                ItemResult.SaveAlreadyMigratedResult(_configuration, _statistics, newMessageId, _user.ImportName, MessageType.Mail, recordDocumentExport: true);

                return;
            }

            // Check the migration vault if the destination has this email
            if (_monitor != null && _monitor.HadDestinationItem(MessageType.Mail, newMessageId))
            {
                Log.Debug("ProcessItem - MessageID {0} already exists on destination", newMessageId);
                ItemResult.SaveAlreadyMigratedResult(_configuration, _statistics, newMessageId, _user.ImportName, MessageType.Mail, recordDocumentExport: true);

                return;
            }

            // Extended properties are read from the PST item, not the MSG or MIME message.
            var extendedProperties = GetExtendedMapiProperties(item);

            ModifyMessage(message);

            itemResult.Id = newMessageId;
            bool saved = true;
            // The NotificationEvents flag comes from the MSG message flags and is passed to the
            // exporter.
            bool hasNotificationFlag = msgMessage.MessageFlags != null && msgMessage.MessageFlags.Contains(Independentsoft.Msg.MessageFlag.NotificationEvents);

            // The exporter is disposed when the try block ends. A success is counted only when
            // ExportMessage and Save both return true; if either returns false, nothing is counted
            // and no item result is saved here.
            using var email = new PstMessageExporter(_configuration, _user, message, _folders[item.ParentId], newMessageId, item.Categories, isDraft, hasNotificationFlag, item.MessageClass);
            email.SetExtendedProperties(extendedProperties);
            email.SetTransportHeaders(item.TransportMessageHeaders);
            if (email.ExportMessage(_statistics))
            {
                if (!email.Save(true))
                {
                    saved = false;
                }
            }
            else
            {
                saved = false;
            }

            if (saved)
            {
                itemResult.Save(true);

                _statistics.EmailExportSuccess++;

                if (_monitor != null)
                {
                    // The monitor receives the exporter's OriginalSize for this message id.
                    _monitor.CheckImport(newMessageId, email.OriginalSize, _statistics, MessageType.Mail);
                }
            }
        }
        catch (ImportThreadException)
        {
            // ImportThreadException is rethrown without being recorded, so it reaches ProcessPst
            // and is wrapped there.
            throw;
        }
        catch (Exception e)
        {
            // Every other failure bumps the failure count and saves an error under the item
            // result's current id, with newMessageId possibly null.
            ++_statistics.EmailExportFailure;
            ItemExporterBase.SaveItemError(itemResult, newMessageId, MessageType.Mail, e);
        }
    }

    /// <summary>
    /// Applies rules to modify message fields.
    /// </summary>
    /// <param name="message"></param>
    private void ModifyMessage(Independentsoft.Email.Mime.Message message)
    {
        // Nothing changes unless ModifyMessages is on. To, Cc and Bcc are edited in place, while
        // From is replaced with a new Mailbox that carries the rewritten address and the original
        // name.
        if (!_configuration.ModifyMessages)
        {
            return;
        }

        // To, Cc and Bcc
        ModifyMailboxes(_configuration, message.To);
        ModifyMailboxes(_configuration, message.Cc);
        ModifyMailboxes(_configuration, message.Bcc);

        // From
        Mailbox from = message.From;
        if (ModifyMailbox(_configuration, ref from))
        {
            message.From = new Independentsoft.Email.Mime.Mailbox(from.EmailAddress, from.Name);
        }
    }

    /// <summary>
    /// foreach iteration variables cannot be passed by ref, so each mailbox goes through the local
    /// m, and its address and name are copied back when a change is reported.
    /// </summary>
    private void ModifyMailboxes(Configuration configuration, IList<Mailbox> mailboxes)
    {
        foreach (var mailbox in mailboxes)
        {
            Mailbox m = mailbox;
            if (ModifyMailbox(configuration, ref m))
            {
                mailbox.EmailAddress = m.EmailAddress;
                mailbox.Name = m.Name;
            }
        }
    }

    /// <summary>
    /// Rewrites only non-blank addresses that fail email validation and contain "/cn"
    /// (case-insensitive). The text after the last "/cn" has the listed characters removed and "@"
    /// plus ImportDomain appended. For example, "/o=Org/cn=Recipients/cn=user1" yields "=user1@"
    /// followed by ImportDomain. Null mailboxes and every other address return false unchanged.
    /// </summary>
    private static bool ModifyMailbox(Configuration configuration, ref Mailbox mailbox)
    {
        if (mailbox == null) return false;

        if (!StringUtil.IsValidEmail(mailbox.EmailAddress) && !string.IsNullOrWhiteSpace(mailbox.EmailAddress))
        {
            string address = mailbox.EmailAddress;

            // Check if we have a cross site exchange address already
            int exIndex = address.LastIndexOf("/cn", StringComparison.OrdinalIgnoreCase);
            if (exIndex != -1)
            {
                // Replace bad data
                var newAddress = address.Substring(exIndex + 3);
                newAddress = newAddress.ReplaceAll(new[] { ' ', '<', '>', '\'', '"', '@', '/' }, string.Empty);

                mailbox.EmailAddress = newAddress + "@" + configuration.ImportDomain;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns an empty list unless the configuration names some properties and the item has
    /// extended properties. Only named tags are considered. A tag matches a configured entry by
    /// GUID (case-insensitive), exact name and type string, and only the first property per GUID
    /// and name is kept.
    /// </summary>
    private List<ExtendedMapiProperty> GetExtendedMapiProperties(Item item)
    {
        List<ExtendedMapiProperty> result = new List<ExtendedMapiProperty>();
        if (_configuration.PstExtendedMapiProperties.Count > 0 && item.ExtendedProperties != null)
        {
            Log.Debug("Found Extended props : {0}", item.ExtendedProperties.Count);
            foreach (var extProp in item.ExtendedProperties)
            {
                if (extProp.Tag is not ExtendedPropertyName)
                {
                    continue;
                }

                // The tag's string form is the fallback name, used in the log if building the GUID
                // or reading the value fails.
                var propertyName = extProp.Tag.ToString();
                try
                {
                    var guid = new Guid(extProp.Tag.Guid);
                    propertyName = ((ExtendedPropertyName)extProp.Tag).Name;

                    ExtendedMapiPropertyName emp = _configuration.PstExtendedMapiProperties.FirstOrDefault(e => e.Guid.Equals(guid.ToString(), StringComparison.OrdinalIgnoreCase) && e.Name.Equals(propertyName) && e.Type.Equals(extProp.Tag.Type.ToString()));
                    if (emp != null && !result.Exists(e => e.PropertyName.Guid.Equals(guid.ToString(), StringComparison.OrdinalIgnoreCase) && e.PropertyName.Name.Equals(propertyName)))
                    {
                        result.Add(new ExtendedMapiProperty { PropertyName = emp, Value = GetValueByType(extProp, extProp.Tag.Type) });
                    }
                }
                catch (Exception e)
                {
                    // A failing property is logged and skipped; the rest of the list is still
                    // built.
                    Log.Debug("Unable to process extended mapi property {0} of type {1} - {2}", propertyName, extProp.Tag.Type, e.Message);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Maps the property type to the matching getter. String, GUID and binary types are read
    /// through GetStringValue, and FileTime and Currency through GetDateTimeValue.
    /// </summary>
    private object GetValueByType(ExtendedProperty prop, PropertyType type)
    {
        object result;
        switch (type)
        {
            case PropertyType.Short:
                result = prop.GetShortValue();
                break;
            case PropertyType.Integer:
                result = prop.GetIntegerValue();
                break;
            case PropertyType.Float:
                result = prop.GetFloatValue();
                break;
            case PropertyType.Double:
                result = prop.GetDoubleValue();
                break;
            case PropertyType.WideCharacter:
            case PropertyType.Guid:
            case PropertyType.WideCharacterArray:
            case PropertyType.Binary:
            case PropertyType.BinaryArray:
                result = prop.GetStringValue();
                break;
            case PropertyType.Boolean:
                result = prop.GetBooleanValue();
                break;
            case PropertyType.Long:
                result = prop.GetLongValue();
                break;
            case PropertyType.FileTime:
            case PropertyType.Currency:
                result = prop.GetDateTimeValue();
                break;
            default:
                // Unlisted types give null, and the caller still adds that null as the property
                // value.
                result = null;
                break;
        }

        return result;
    }

    /// <summary>
    /// Checks whether a message contains purview strings, which are then modified to handle the Purview URL issue.
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    private bool ContainsPurviewString(Independentsoft.Msg.Message msg)
    {
        // Returns true as soon as the subject, internet message id or message class contains the
        // constant; null fields are skipped. string.Contains here is ordinal and case-sensitive.
        if (msg.Subject != null && msg.Subject.Contains(Constants.PURVIEW_STRING))
        {
            return true;
        }

        if (msg.InternetMessageId != null && msg.InternetMessageId.Contains(Constants.PURVIEW_STRING))
        {
            return true;
        }

        if (msg.MessageClass != null && msg.MessageClass.Contains(Constants.PURVIEW_STRING))
        {
            return true;
        }

        return false;
    }
}
