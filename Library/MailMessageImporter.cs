/*
 * Imports stored mail messages into Exchange Web Services, one at a time, either from every
 * database entry for the import name or from a given list of message ids. Each message is loaded,
 * filtered by date, then handed to processMessage, which builds the import name, skips messages
 * already known to the folder migrator, picks a destination folder, uploads the item and records
 * the outcome. Both loops add up message sizes and force a memory flush once the total passes a
 * threshold. For OneDrive document migration, attachments are uploaded through lazily created
 * SharePoint helpers that are kept in fields and reused across messages.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.ExchangeWS;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;
using DriveType = MelveVia.Migrate.Migration.Core.DriveType;
using Constants = MelveVia.Migrate.Migration.ExchangeWS.Constants;

/// <summary>
/// Imports the stored mail messages into Exchange
/// </summary>
internal sealed class MailMessageImporter : ImportJobBase
{
    /// <summary>
    /// The logger name is fixed and shared with other importer log output, so filtering by this
    /// name also picks up those entries.
    /// </summary>
    private static readonly Logger Log = LogManager.GetLogger("Migrate.Migration.ExchangeWS.ExchangeWSImporter");

    private readonly ExchangeService _service;
    private readonly ExchangeFolderMigrator _folders;
    private readonly string _importName;
    private readonly UserConfiguration _user;
    private readonly ExchangeItemUploader _itemUploader;
    /// <summary>
    /// These three helpers are not readonly because GetOrUploadAttachment creates each of them the
    /// first time it is needed and keeps it for later messages.
    /// </summary>
    private IOneDriveSharePointObjectFactory _sharepointCloudLibraryFactory;
    private ISharePointOnlineService _sharepointOnlineService;
    private IOneDriveImporter _oneDriveImportDocumentUser;

    /// <summary>
    /// The SharePoint service passed in may be null; GetOrUploadAttachment then builds one on
    /// demand.
    /// </summary>
    public MailMessageImporter(Configuration configuration, ExchangeService service, UserConfiguration user, ExchangeFolderMigrator _folders,
      ExchangeCategoryManager categoryManager, ISharePointOnlineService _sharepointOnlineService)
    : base(configuration)
    {
        this._service = service;
        this._importName = user.ImportName;
        this._user = user;
        this._folders = _folders;
        // The category manager becomes the export sink inherited from ImportJobBase.
        ExportSink = categoryManager;
        this._sharepointOnlineService = _sharepointOnlineService;
        _itemUploader = new ExchangeItemUploader(Configuration);
    }

    /// <summary>
    /// Any exception that escapes the loop is wrapped and rethrown, so the remaining entries are
    /// not imported. Most per-message errors are recorded by processMessage and do not reach this
    /// point.
    /// </summary>
    public void ImportMessages(IUserStatistics userStats)
    {
        try
        {
            Log.Debug("ImportMessage");
            // Get a list of unimportant messages that are queued for storage
            IDbAccess dbAccess = DbAccessFactory.Create(Configuration, MailMessageFactory.GetConcreteType(), _importName, false, false, false);
           
                // Reads every queued entry stored for this import name. The resolved string
                // argument is passed through unchanged.
                var messages = dbAccess.GetEntries(Constants.Credentials, StringResolver.GetString(1588504491), _importName);
                long messagesSize = 0;
                for (int i = 0; i < messages.Length; i++)
                {
                    // Checks available memory before each message, so a shortage is detected
                    // before the next message is loaded.
                    MemoryUtils.CheckMemoryAvailableToPerformOperation(Configuration, Log, messages[i].Id);

                    // Load in the message
                    IInternalMailMessage internalMailMessage = MailMessageFactory.Create(Configuration, _importName);

            // The try/finally disposes the loaded message whether it imported, was filtered out,
            // or failed.
            try
            {
                // A message that cannot be loaded is recorded as a failure for its id, and the
                // loop moves on to the next entry.
                if (internalMailMessage.Load(messages[i].Id))
                {
                    // Messages outside the configured date range are skipped without a result, but
                    // their size still counts toward the flush threshold.
                    if (MailFilter.CheckMessageDateIsInRange(Configuration, internalMailMessage))
                    {
                        var importSw = Stopwatch.StartNew();
                        try
                        {
                            processMessage(userStats, internalMailMessage, dbAccess);
                            importSw.Stop();
                            Log.Debug("Imported message {0} in {1} ms", internalMailMessage.Id, importSw.ElapsedMilliseconds);
                        }
                        finally
                        {
                            // The stopwatch is still running only if processMessage threw, so it
                            // is stopped here on that path.
                            if (importSw.IsRunning)
                            {
                                importSw.Stop();
                            }
                        }
                    }

                    // Adds up the loaded sizes. For example, three messages of 120000 each reach
                    // 360000, which passes the limit and resets the total to 0.
                    messagesSize += internalMailMessage.MessageSize;
                }
                else
                {
                    var description = string.Format(Error.ErrorMessageLoadForBatchMessage, messages[i].Id);
                    // A placeholder ImportMessageBase with item type 0 stands in for the message
                    // that could not be loaded, so the failure can still be stored against its id.
                    ItemResultsHelper.ProcessResults(Configuration, dbAccess, userStats, new BatchResult[] {
                                new BatchResult(
                                messages[i]
                                .Id, ItemResult.RESULT_FAILURE, description)
                                }, MessageType.Undefined, new IImportMessage[] {
                                new ImportMessageBase(messages[i]
                                .Id, 0) }, _importName, false, false, true);
                }

                if (messagesSize > 300000L)
                {
                    // Suggest garbage collection
                    MemoryUtils.FlushMemory(true);
                    messagesSize = 0;
                }
            }
            finally
            {
                        if (internalMailMessage != null)
                {
                    internalMailMessage.Dispose();
                }
            }
        }
            
        }
        catch (Exception ex)
        {
            // Logs the error, then wraps it so callers see a single importer exception type with
            // the original error as the inner exception.
            Log.Error(ex, "Error creating message {0}", ex.Message);
            throw new ExchangeWSImporterException(String.Format(Error.ErrorCreatingMessage, ex.Message), ex);
        }
    }

    /// <summary>
    /// Unlike ImportMessages, errors here are handed to errorCallback instead of being thrown. A
    /// message that fails to load throws a DatabaseException, which ends the loop and goes to the
    /// callback, so later ids in the list are not processed.
    /// </summary>
    public void ImportMessageIds(IUserStatistics userStats, List<string> messagesToImport, Action<Exception> errorCallback)
    {
        try
        {
            Log.Debug("ImportMessage");
            // Get a list of unimportant messages that are queued for storage
            IDbAccess dbAccess = DbAccessFactory.Create(Configuration, MailMessageFactory.GetConcreteType(), _importName, false, false, false);
           
           
            // Same size tracking as ImportMessages: once the running total passes 300000, memory
            // is flushed and the total starts again from zero.
            long messagesSize = 0;
            foreach (var messageId in messagesToImport)
            {
                // Load in the message
                IInternalMailMessage internalMailMessage = MailMessageFactory.Create(Configuration, _importName);

                try
                {
                    if (internalMailMessage.Load(messageId))
                    {
                        if (MailFilter.CheckMessageDateIsInRange(Configuration, internalMailMessage))
                        {
                            var importSw = Stopwatch.StartNew();
                            try
                            {
                                processMessage(userStats, internalMailMessage, dbAccess);
                                importSw.Stop();
                                Log.Debug("Imported message {0} in {1} ms", internalMailMessage.Id, importSw.ElapsedMilliseconds);
                            }
                            finally
                            {
                                if (importSw.IsRunning)
                                {
                                    importSw.Stop();
                                }
                            }
                        }

                        messagesSize += internalMailMessage.MessageSize;
                    }
                    else
                    {
                        // Throwing here sends control to the outer catch, which reports the
                        // problem through errorCallback.
                        throw new DatabaseException(string.Format(Error.ErrorMessageLoadForBatchMessage, messageId));
                    }

                    if (messagesSize > 300000L)
                    {
                        // Suggest garbage collection
                        MemoryUtils.FlushMemory(true);
                        messagesSize = 0;
                    }
                }
                finally
                {
                    if (internalMailMessage != null)
                    {
                        internalMailMessage.Dispose();
                    }
            }
        }
            
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error creating message {0}", ex.Message);
            errorCallback(new ExchangeWSImporterException(String.Format(Error.ErrorCreatingMessage, ex.Message), ex));
        }
    }
    
    /// <summary>
    /// A message counts as migrated if the folder migrator already holds any of three keys: the
    /// composite import name, the message id or the metadata id.
    /// </summary>
    private bool IsMessageMigrated(IInternalMailMessage message, string exchangeWsImportName, string messageName)
    {
        return _folders.ContainsMailItem(exchangeWsImportName) ||
               _folders.ContainsMailItem(messageName) ||
               _folders.ContainsMailItem(message.GetMetadataId());
    }

    /// <summary>
    /// Create a MailMessage from data loaded from DB
    /// </summary>
    /// <param name="message"></param>
    /// <param name="dbAccess"></param>
    private void processMessage(IUserStatistics userStats, IInternalMailMessage message, IDbAccess dbAccess)
    {
        // messageName is the stored message id. It is used as the result key, the OneDrive drive
        // item id and the duplicate-check key.
        string messageName = string.Empty;
        FolderId destFolderId = null;
        messageName = message.Id;

        // Chat messages are recorded under the chat message type; all others use Undefined.
        MessageType messageType = message.IsChat ? MessageType.Chat : MessageType.Undefined;
        // The description combines the message date and subject and is attached to result records.
        string description = $"{StringResolver.GetString(1588504442)}{message.EmailDate}{StringResolver.GetString(1588504437)}{message.InternalSubject}";
        try
        {
            MelveVia.Migrate.Migration.ExchangeWS.MailMessage dstMessage;
            string exchangeWsImportName;

            exchangeWsImportName = message.InternalMessageId;
            if (_user.IsGroupOrPublicFolder())
            {
                if (Configuration.ExchangeWsNestPublic && !string.IsNullOrEmpty(Configuration.ExchangeWsNestedPublicName))
                {
                    // For groups and public folders, the lowercased folder path is appended to the
                    // message id. For example, id "abc", nested name "Pub" and import name "Sales"
                    // give "abcpub/sales". Without nesting the result would be "abcsales".
                    exchangeWsImportName = exchangeWsImportName + (Configuration.ExchangeWsNestedPublicName + "/" + _user.ImportName).ToLower();
                }
                else
                    {
                        exchangeWsImportName = exchangeWsImportName + _user.ImportName.ToLower();
                    }
            }

            Log.Debug("Committing mapiMessage to Exchange using messageName: {0}, CompositeItem: {1}", messageName, exchangeWsImportName);

            // In OneDrive document mode the message is turned into MIME bytes and parsed back, so
            // its attachments can be uploaded before the Exchange item is built.
            if (Configuration.DocumentsMigrationType == DocumentMigrationType.ONE_DRIVE)
            {
                // generate mime file
                MailMessageUtils.EnsureRfc822Bytes(Configuration, message, BackingFileOperation.Read);

                message.SetFromMimeBytes(message.Rfc822Message);
                // Each unique To recipient gets read access on the uploaded documents through an
                // ACL entry.
                var userAcl = message.GetUniqueRecipients(MelveVia.Migrate.Common.RecipientType.To)
                    .Select(r => new AclItem()
                    {
                        User = r
                    }).ToList();
                var importedDocuments = GetOrUploadAttachment(userStats, userAcl, messageName);

                int documentsNotUploaded = importedDocuments.Count(document => document.HasException);

                // If any document fails to upload, an exception is thrown. The general catch below
                // records the whole message as a failure and does not import it.
                if (documentsNotUploaded > 0)
                {
                    throw new MelveVia.Migrate.Migration.SharePoint.SharePointImporterException($"{documentsNotUploaded} documents were not able to be uploaded to One Drive");
                }

                // Links to the uploaded documents are written into the message only when the
                // setting is on and at least one document was processed.
                if (Configuration.DocumentsModifyMessages && importedDocuments.Count > 0)
                {
                    EmailUtils.ModifyMessagesWithDocumentUris(message, importedDocuments, DriveType.ONE_DRIVE);
                }
            }

            // An already migrated message has its temp file removed and is recorded as existing.
            // The return skips the upload entirely.
            if (IsMessageMigrated(message, exchangeWsImportName, messageName))
            {
                MailMessageUtils.CleanupTempFile(Configuration, message);
                ItemResultsHelper.ProcessResults(Configuration, dbAccess, userStats, new BatchResult[] {
                                new BatchResult(messageName, ItemResult.RESULT_SUCCESS_EXISTS,
                                Error.ErrorMessageMigratedForMessage, description, null, null)
                            }, messageType,
                            new IImportMessage[] {
                                new ImportMessageBase(messageName, 0),
                            }, _importName, false, false, true);
                return;
            }

            // With archive folder structure on, the full source folder path becomes the folder
            // name. Clearing the four special-folder flags makes the message go to a folder with
            // that name instead of Inbox, Sent, Trash or Drafts.
            if (Configuration.ArchiveFolderStructure)
            {
                Log.Debug("ArchiveFolderStructure activated for message {0}, add whole folder path to subject", messageName);
                message.FolderName = ItemExporterBase.GetFullFolderName(Configuration, _user, message);
                message.IsInbox = false;
                message.IsSent = false;
                message.IsDraft = false;
                message.IsTrash = false;
            }

            // Branch order matters: bot users always go to the root folder, and groups
            // or public folders go to a folder named after the mailbox. Only the remaining cases
            // use the recoverable-item or folder-name rules.
            if (_user.ObjectType == UserType.BotUser)
            {
                destFolderId = _folders.GetRootFolderId();
            }
            else if (_user.IsGroupOrPublicFolder())
            {
                destFolderId = _folders.GetOrCreateMailFolder(_user.ImportName, BasicFolderType.MailBasic);
            }
            else if (message.IsRecoverableItem)
            {
                // Recoverable items also pass the root folder type, so their folder is created
                // relative to that root.
                destFolderId = _folders.GetOrCreateStandardFolderChild(message.FolderName, message.IsInbox, message.IsSent, message.IsTrash, message.IsDraft, _folders.GetRootFolderType());
            }
            else if (!(message.IsInSpecialFolder()) && string.IsNullOrEmpty(message.FolderName))
            {
                // Messages that have no folder name and are not in a special folder go to the
                // constant unknown folder.
                destFolderId = _folders.GetOrCreateStandardFolderChild(Constants.UnknownFolderName, message.IsInbox, message.IsSent, message.IsTrash, message.IsDraft);
            }
            else
            {
                destFolderId = _folders.GetOrCreateStandardFolderChild(message.FolderName, message.IsInbox, message.IsSent, message.IsTrash, message.IsDraft);
            }
            
            Log.Debug("Creating message {0} on folder {1}", messageName, destFolderId.Id);

            // The Exchange item is built against the chosen folder. It is disposed in the finally
            // below whether the upload succeeds or fails.
            dstMessage = ExchangeItemMapper.CreateExchangeWsMailMessage(_service.Service, Configuration, destFolderId, _user, message);

            try
            {
                // Category data is gathered before the upload so it is available when the item is
                // sent.
                BufferMessageProperties(message);

                Log.Debug("Buffer properties from message {0}", messageName);
                ItemId itemId;

                // The returned ItemId is needed for the follow-up task update below.
                itemId = _itemUploader.UploadMessage(_service.Service.Url, _service.Service, dstMessage, 0);

                // Tasks marked complete need a second update after the upload, because the
                // completion properties are set on the item that already exists.
                if (message.IsTask)
                {
                    if (message.MailFlagStatus.Equals(MailFlagStatus.MarkedAsComplete))
                    {
                        Log.Debug("Marking task {0} as completed", message.Id);

                        var properties = new List<Property>
                        {
                            new Property(MessagePropertyPath.FlagStatus, FlagStatus.Complete),
                                new Property(new PropertyTag(0x0E2B0003),
                                    1L)
                        };

                        var pidLidTaskStatus = new PropertyId(34096, StandardPropertySet.Common, MapiPropertyType.String);
                        var pidLidPercentComplete = new PropertyId(34239, StandardPropertySet.Common, MapiPropertyType.SystemTime);
                        var pidLidTaskComplete = new PropertyId(34071, StandardPropertySet.Common, MapiPropertyType.SystemTime);

                        // A start or due time equal to the epoch marks an unset value and is left
                        // out. Only a real due time also sets the task completion date.
                        if (!message.FlagStartTime.Equals(DateTimeUtility.EpochTime))
                        {
                            properties.Add(new Property(MessagePropertyPath.StartDate, message.FlagStartTime));
                        }

                        if (!message.FlagDueTime.Equals(DateTimeUtility.EpochTime))
                        {
                            properties.Add(new Property(MessagePropertyPath.DueDate, message.FlagDueTime));
                            properties.Add(new Property(pidLidTaskComplete, message.FlagDueTime));
                        }
                        properties.Add(new Property(pidLidTaskStatus, Constants.TaskCompleteStatus));
                        properties.Add(new Property(pidLidPercentComplete, DateTime.Now));

                        var itemChange = new ItemChange(itemId);
                        itemChange.PropertiesToSet.AddAll(properties);

                        _service.UpdateItem(itemChange, 0);
                    }
                }
                // Success is recorded with the uploaded Exchange item as the import message,
                // rather than a placeholder.
                ItemResultsHelper.ProcessResults(Configuration, dbAccess, userStats, new BatchResult[] {
                                new BatchResult(message.Id, ItemResult.RESULT_SUCCESS,
                                Error.ErrorCreatedMessage, description, null, null)
                            }, messageType,
                            new IImportMessage[] {
                                dstMessage,
                            }, _importName, false, false, true);
            }
            finally
            {
                if (dstMessage != null)
                {
                    ((IDisposable)dstMessage).Dispose();
                }
            }
        }
        catch (MelveVia.Migrate.Common.Exceptions.FailMigrationException ex)
        {
            // A FailMigrationException is recorded as a failure and then its inner exception is
            // rethrown. That exception reaches the caller's catch and stops the remaining
            // messages.
            Log.Error(ex, "Problem creating message {0}", messageName);
            ItemResultsHelper.ProcessResults(Configuration, dbAccess, userStats, new BatchResult[] {
                                        new BatchResult(
                                        messageName,
                                        ItemResult.RESULT_FAILURE,
                                        ex.Message)
            }, messageType, _importName);

            throw ex.InnerException;
        }
        catch (Exception ex)
        {
            // Any other error is recorded as a failure, together with the description and the
            // message's retry setting, and then swallowed, so the calling loop goes on to the next
            // message.
            Log.Error(ex, "Problem creating message {0}", messageName);
            ItemResultsHelper.ProcessResults(Configuration, dbAccess, userStats, new BatchResult[] {
                        new BatchResult(
                        messageName,
                        ItemResult.RESULT_FAILURE,
                        ex.Message, description, null ,message.FailedItemRetry)
            }, messageType, _importName);
        }
        finally
        {
            // A light memory flush runs after every message, whatever the outcome.
            MemoryUtils.FlushMemoryLow();
        }
    }

    /// <summary>
    /// Modify message implementation
    /// </summary>
    /// <param name="message">Message to modify</param>
    private void BufferMessageProperties(IInternalMailMessage message)
    {
        // Categories are only handled when the import platform is newer than Exchange 2007.
        if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(Configuration.MigrationPlatformImport))
        {
            ////Category labels

            var categories = new List<ColoredCategory>();
            foreach (string label in message.Labels)
            {
                // Each label reuses the message's colored category of the same name when one
                // exists. For example, label "Work" keeps the color of an existing "Work"
                // category, and an unmatched label becomes a category with only a name.
                ColoredCategory coloredCategory = message.Categories.FirstOrDefault(coloredCat => label.Equals(coloredCat.Name));
                categories.Add(coloredCategory ?? new ColoredCategory()
                {
                    Name = label
                });
            }

            // The collected categories are passed on together with the label replacements
            // configured for this user.
            AddCategories(categories, MessageLabelHelper.GetReplacedMessageLabels(Configuration, _user));
        }

    }

    /// <summary>
    /// The factory, SharePoint service and OneDrive importer are each created once, in that order,
    /// since each step needs the one before it. Later messages reuse them. The message id is passed
    /// on as the drive item id.
    /// </summary>
    List<UploadedDocument> GetOrUploadAttachment(IUserStatistics userStats, List<AclItem> userAcl, string driveItemId)
    {
        if (_sharepointCloudLibraryFactory == null)
        {
            _sharepointCloudLibraryFactory = new OneDriveSharePointObjectFactory(
                new ConfigurationResolver(Configuration, Direction.Reset, true));
        }

        if (_sharepointOnlineService == null)
        {
            _sharepointOnlineService = _sharepointCloudLibraryFactory.CreateSharePointOnlineService(_user, null, false, false, userStats);
        }

        Log.Debug("GetOrUploadAttachment, driveItemId={0}", driveItemId);

        if (_oneDriveImportDocumentUser == null)
        {
            _oneDriveImportDocumentUser = _sharepointCloudLibraryFactory.CreateOneDriveImporter(_user, _sharepointOnlineService);
        }

        return _oneDriveImportDocumentUser.ProcessDocumentId(userStats, driveItemId, userAcl);
    }
}
