/*
 * Imports mail messages from mbox-style archives, read from a file path or a stream, into a
 * migration queue, for one import user. The constructor picks the special-folder names, Message-ID
 * policy and destination mode from either the Google Vault or the file-system archive settings.
 * Each process call can open a label cache database, then hands a parser to ProcessMessages. Each
 * message goes through ProcessMailMessage, which runs these steps in order: assign an ID, drop
 * duplicates, apply the date and history filters, merge labels, choose a destination, apply the
 * folder rules and import. The duplicate set and the label cache handle are shared across calls
 * until Dispose.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using File = System.IO.File;
using Path = System.IO.Path;

namespace MelveVia.Migrate.Migration.Core.EmailArchive;

public partial class MailArchiveExporter : IMailArchiveExporter, IDisposable
{
    protected readonly Configuration _configuration;
    protected readonly UserConfiguration _userConfiguration;
    protected readonly IUserStatistics _statistics;
    protected readonly IImportMonitor _monitor;
    /// <summary>
    /// Holds message IDs already seen, each with the import-name suffix. It lives as long as the
    /// exporter, so a repeated ID is skipped across every file or stream this instance processes,
    /// not only within one file.
    /// </summary>
    private readonly SqliteBackedDictionary<object> _processedMessageIds;
    /// <summary>
    /// Read by position. SetWellKnownFolderName treats entry 0 as inbox, 1 as draft, 2 as sent and
    /// 3 as trash. The folder rule methods index the same positions, so the configured list needs
    /// at least four entries or those lookups throw.
    /// </summary>
    private readonly List<string> _specialFolderNames;
    /// <summary>
    /// When true, a message without a Message-ID header gets a generated ID instead of being
    /// rejected.
    /// </summary>
    private readonly bool _autoGenerateMessageId;
    /// <summary>
    /// True when the destination type is Labels. SaveItem then filters by the label header even
    /// when a folder name is set.
    /// </summary>
    private readonly bool _specialFoldersCreate;
    /// <summary>
    /// Assigned only by the process methods when hasCachedLabels is true. LookupLabelsFromCache
    /// dereferences it, so a cache lookup needs a process call that created it first.
    /// </summary>
    private IDbAccess _dbAccess;
    /// <summary>
    /// Counts messages whose import was saved in CheckMigrationHistory. It is never reset, so it
    /// spans every file this instance processes.
    /// </summary>
    private int _importCount;
    private bool _disposed;
    private static Logger logger = LogManager.GetLogger("MailArchiveExporter");

    public MailArchiveExporter(Configuration configuration, UserConfiguration userConfiguration,
        IUserStatistics statistics, IImportMonitor monitor)
    {
        // The monitor argument is not checked. Every use of _monitor below tests it for null, so
        // passing none just turns off the destination-item check and import notification.
        ThrowIf.Argument.IsNull(configuration);
        ThrowIf.Argument.IsNull(userConfiguration);
        ThrowIf.Argument.IsNull(statistics);
        _configuration = configuration;
        _userConfiguration = userConfiguration;
        _statistics = statistics;
        _monitor = monitor;
        _processedMessageIds = new SqliteBackedDictionary<object>(configuration, false);
        // Only the Gmail platform reads the Google Vault settings. Every other platform, OneDrive
        // included, takes the file-system archive settings.
        if (_configuration.MigrationPlatform == MigrationPlatformExport.Gmail)
        {
            _specialFolderNames = _configuration.GoogleVaultArchiveSpecialFolderNames;
            _autoGenerateMessageId = _configuration.GoogleVaultArchiveAutoMessageIds;
            _specialFoldersCreate = _configuration.GoogleVaultArchiveDestinationFolderType ==
                                    GoogleVaultArchiveDestinationFolderType.Labels;
        }
        else
        {
            _specialFolderNames = _configuration.FileSystemArchiveSpecialFolderNames;
            _autoGenerateMessageId = _configuration.FileSystemArchiveAutoMessageIds;
            _specialFoldersCreate = _configuration.FileSystemArchiveDestinationFolderType ==
                                    FileSystemArchiveDestinationFolderType.Labels;
        }

        logger.Debug("Special Folders: '{0}'", StringUtil.GetListString(_specialFolderNames));
    }

    public void ProcessFile(string filePath, string folderName, bool hasCachedLabels = false, bool isChat = false)
    {
        // The path must be non-empty and the folder name non-null before any parsing starts.
        ThrowIf.Argument.IsEmpty(filePath);
        ThrowIf.Argument.IsNull(folderName);
        // Runs synchronously: it returns only after every message in the file has been handled.
        // The parser is chosen from the configured archive format.
        ProcessFileAsync(filePath, folderName, hasCachedLabels, isChat);
    }

    /// <summary>
    /// Unlike ProcessFile, folderName is not validated here. filePath is only logged and passed to
    /// ProcessMessages, while the content comes from the stream.
    /// </summary>
    public void ProcessStream(Stream stream, string filePath, string folderName, bool hasCachedLabels = false, bool isChat = false)
    {
        ThrowIf.Argument.IsEmpty(filePath);
        ThrowIf.Argument.IsNull(stream);
        // Delegates to the private overload, which always parses with MboxoBinaryParser, whatever
        // the configured format.
        ProcessStream(stream, filePath, folderName, hasCachedLabels, isChat, "Standard");
    }

    public void Dispose()
    {
        // Releases resources through the virtual overload, then suppresses finalization, since
        // there is nothing left for a finalizer to do.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // The duplicate-ID dictionary is the only resource released here. It is released
                // only on an explicit Dispose, never from a finalizer path.
                _processedMessageIds?.Dispose();
            }
        }

        _disposed = true;
    }

    private void ProcessStream(Stream stream, string filePath, string folderName, bool hasCachedLabels, bool isChat, string strategyLogName)
    {
        logger.Debug("Processing import file: '{0}' using archive folder: '{1}'", filePath, folderName);
        // The cache connection must exist before ProcessMessages runs, because SetMessageLabels
        // reads labels through _dbAccess when checkLabels is set.
        if (hasCachedLabels)
        {
            _dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalObjectCache),
                _userConfiguration.ImportName, true, false, false);
        }

        using MboxoBinaryParser parser = new MboxoBinaryParser(stream, FileSystemArchiveFormatType.Unknown);
        // Runs inside the using scope, so the parser stays open for every message and is disposed
        // once all are processed.
        ProcessMessages(filePath, folderName, hasCachedLabels, parser, isChat);
    }

    private void ProcessFileAsync(string filePath, string folderName, bool hasCachedLabels, bool isChat)
    {
        logger.Debug("Processing import file: '{0}' using archive folder: '{1}'", filePath,
            folderName);
        if (hasCachedLabels)
        {
            // Opened here rather than in the constructor so that only runs asking for cached
            // labels pay for the database. A new connection replaces the field on each such call.
            _dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalObjectCache),
                _userConfiguration.ImportName, true, false, false);
        }

        using MboxBinaryParser parser = MboxBinaryParserFactory.GetParserForSelectedFormat(_configuration.FileSystemArchiveFormatType, filePath);
        // The parser comes from the configured FileSystemArchiveFormatType and reads directly from
        // filePath.
        ProcessMessages(filePath, folderName, hasCachedLabels, parser, isChat);
    }

    private bool SkipFileDeprovisioningMode(bool isFile, bool isDeprovisioningMode)
    {
        // True only when the configuration is in deprovisioning mode, isFile is set and the
        // caller's flag is false. For example, config on, isFile true and flag false gives true;
        // every other combination gives false.
        return (_configuration.IsDeprovisioningMode && isFile && !isDeprovisioningMode);
    }

    /// <summary>
    /// Finishes an encrypted message write and derives its final ID. It copies the key, IV, random
    /// block and hash onto the message, then moves the written file to a name derived from the
    /// message. It returns true when that target already exists, in which case the file stays at
    /// filePath. outputStream must be an Rfc822CryptoStream.
    /// </summary>
    private bool FinalizeRfc822Item(string filePath, Stream outputStream, IInternalMailMessage message)
    {
        bool duplicateMessage = false;
        Rfc822CryptoStream rfc822CryptoStream = outputStream as Rfc822CryptoStream;
        // Headers, the hash, Length and HasAttachments are all read below, after the write is
        // completed.
        rfc822CryptoStream.CompleteWrite();
        string id = MailMessageUtils.GetHeaderValue(rfc822CryptoStream.Headers, MessageConstants.MESSAGE_ID_HEADER);
        // Without a Message-ID, it either throws MailArchiveExportException or generates an ID
        // from the headers, depending on _autoGenerateMessageId.
        if (id == null)
        {
            if (!this._autoGenerateMessageId)
            {
                throw new MailArchiveExportException($"Required header: '{MessageConstants.MESSAGE_ID_HEADER}' with value as BootupRequestID<>@UnsecureID[<PST Folder ID>] is missing in the email message");
            }

            id = MessageIdHelper.AutoGenerateId(rfc822CryptoStream.Headers);
        }

        // Holds the path header value, despite the name. When present, the SHA1 of its
        // upper-invariant form is appended, so the same Message-ID under two different paths gets
        // distinct IDs and the path's case does not matter. For example, "<a@b>" with path
        // "inbox/x" becomes "<a@b>" + delimiter + SHA1("INBOX/X").
        string messageIdExtraFieldName = MailMessageUtils.GetHeaderValue(rfc822CryptoStream.Headers, MessageConstants.PATH_HEADER);
        if (!string.IsNullOrEmpty(messageIdExtraFieldName))
        {
            id += MessageConstants.MESSAGE_ID_DELIMITER + StringUtil.SHA1(messageIdExtraFieldName.ToUpperInvariant());
        }

        // The message's internal Id carries an extra import-name suffix, while the header written
        // below keeps the ID without it.
        message.Id = id + MessageConstants.MESSAGE_ID_DELIMITER + _userConfiguration.ImportName;

        message.AddHeaderField(MessageConstants.MESSAGE_ID_HEADER, id);
        // The stream's AES key, IV and random block are stored on the message, so the stored
        // encrypted content can be matched with its key material later.
        message.StoreIVBytes = rfc822CryptoStream.Aes.IV;
        message.StoreKeyBytes = rfc822CryptoStream.Aes.Key;
        message.StoreRandomValue = rfc822CryptoStream.RandomBlock;
        message.Md5Hash = rfc822CryptoStream.GetDestinationHash();
        MailMessageUtils.SetDeprovisioningHeaders(rfc822CryptoStream.Headers, id, message,
            rfc822CryptoStream.Length, rfc822CryptoStream.HasAttachments);
        // The stream is disposed before File.Move touches filePath.
        rfc822CryptoStream.Dispose();
        // Computed only after the Id, hash and crypto fields above are set on the message.
        string applicationId = MailMessageUtils.GetTempFileName(_configuration, message);
        // An existing target counts as a duplicate. The file is not moved, so an earlier copy is
        // never overwritten.
        if (File.Exists(applicationId))
        {
            logger.Warn("Duplicate message: '{0}' for item with id: '{1}'", applicationId, message.Id);
            duplicateMessage = true;
        }
        else
        {
            File.Move(filePath, applicationId);
            logger.Trace("Moved: '{0}' to: '{1}'", filePath, applicationId);
        }

        return duplicateMessage;
    }

    private Stream GetStreamForDeprovisioningMode(string filePath)
    {
        // In deprovisioning mode it returns an encrypted stream backed by filePath, opened or
        // created. Otherwise it returns a plain in-memory stream. FinalizeRfc822Item expects the
        // encrypted variant.
        return _configuration.IsDeprovisioningMode ? new Rfc822CryptoStream(filePath, FileHashType.Outlook, 
                FileHashUtils.GetImportType(_configuration), BackingFileOperation.OpenOrCreate, false, true, true)
                : new MemoryStream();
    }

    /// <summary>
    /// Runs the per-message steps in order: ID, duplicate check, date filter, migration history,
    /// destination check, labels, destination folder, trash flag, folder rules and import. It
    /// returns true only when CheckMigrationHistory imported the message; every skip or failure
    /// returns false.
    /// </summary>
    private bool ProcessMailMessage(IInternalMailMessage message, string mboxoPath, string folderName, bool checkLabels, bool isChat)
    {
        string messageKind = isChat ? StandardMessages.CHAT : StandardMessages.EMAIL;
        logger.Trace("Checking for {0} in archive located at: '{1}'", messageKind, mboxoPath);
        message.IsChat = isChat;
        // IsVault marks messages from the Gmail platform only.
        message.IsVault = _configuration.MigrationPlatform == MigrationPlatformExport.Gmail;
        string messageId = message.GetHeaderField(MessageConstants.MESSAGE_ID_HEADER);
        // Keeps the raw header value for the label cache lookup in SetMessageLabels. It stays null
        // when the ID is generated, and LookupLabelsFromCache then returns null, so a message with
        // a generated ID never gets cached labels.
        string id = messageId;
        message.MessageId = messageId;
        if (messageId == null)
        {
            if (this._autoGenerateMessageId)
            {
                messageId = MessageIdHelper.AutoGenerateId(message);
                message.MessageId = messageId;
            }
            else
            {
                string item = "Required header: 'Message-ID' with value as BootupRequestID<>@UnsecureID is missing in the " + messageKind;
                logger.Warn(item);
                // A missing ID with auto-generation off is recorded as an item export failure and
                // then skipped. Unlike FinalizeRfc822Item, it does not throw.
                ItemResult.RecordItemExportFailure(_configuration, null, _userConfiguration.ImportName, MessageType.Message, item, _statistics, null);
                return false;
            }
        }

        // The import-name suffix keeps the same Message-ID under different import names as
        // distinct keys. For example, "<a@b>" with import "user1" becomes "<a@b>" + delimiter +
        // "user1".
        messageId += MessageConstants.MESSAGE_ID_DELIMITER + _userConfiguration.ImportName;
        if (_processedMessageIds.ContainsKey(messageId))
        {
            logger.Debug("Skipping message: '{0}' because it appears to be a duplicate in file: '{1}'", messageId, mboxoPath);
            return false;
        }

        // The ID is recorded before the date and history filters, so a message skipped later still
        // counts as seen. A later copy with the same ID is then dropped as a duplicate.
        _processedMessageIds.Add(messageId);
        message.Id = messageId;

        if (!MailFilter.CheckMessageDateIsInRange(this._configuration, message))
        {
            logger.Debug("Skipping item: '{0}' because it is outside of the specified date range in file: '{1}'", messageId, mboxoPath);
            return false;
        }

        // Resolved from the DI container for every message.
        IMigrationHistoryWorkerManager migrationHistoryWorkerManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
        bool isMigrationResultInHistory =
            migrationHistoryWorkerManager.HadHistoryResult(_configuration, _userConfiguration.ImportName, messageId);
        if (isMigrationResultInHistory)
        {
            logger.Debug("Skipping item: '{0}' because it was found in migration history in file: '{1}'",
                messageId, mboxoPath);
            // Counted as already migrated, with "MigrationHistory" as the source, rather than as a
            // failure.
            ItemResult.SaveAlreadyMigratedResult(_configuration, this._statistics, messageId, _userConfiguration.ImportName,
                MessageType.Message, true, true, "MigrationHistory");
            return false;
        }

        // A null monitor turns this check off entirely.
        bool existsInHistory = _monitor != null && _monitor.HadDestinationItem(MessageType.Message, messageId, null, null);
        if (existsInHistory)
        {
            logger.Debug("Skipping item: '{0}' because it was already imported to the destination user",
                messageId);
            ItemResult.SaveAlreadyMigratedResult(_configuration, this._statistics, messageId, _userConfiguration.ImportName,
                MessageType.Message, true, true, "DestinationUser");
            return false;
        }

        //Labels
        this.SetMessageLabels(message, mboxoPath, checkLabels, id);

        //Destination Folder
        string fileName = Path.GetFileName(mboxoPath);
        // The archive's file name without its extension is the folder name the per-archive
        // destination types use.
        string shortFileName = fileName.GetFileNameWithoutExtensionSafe();
        // Must follow SetMessageLabels, because SetDestination reads the label header that
        // SetMessageLabels may have rewritten.
        this.SetDestination(shortFileName, folderName, message);

        // message.Labels is filled by SetDestination through AddLabel, so this check must come
        // after it.
        if (_configuration.MigrateDeletedItemsToLitigationHold && message.Labels.Contains(MessageConstants.GOOGLE_LABEL_TRASH))
        {
            message.IsRecoverableItem = true;
        }

        // SaveItem only decides whether the folder or label rules allow the message;
        // CheckMigrationHistory does the import.
        if (this.SaveItem(message, messageId))
        {
            // A false result covers a failed import, a failed save and any caught exception.
            if (CheckMigrationHistory(message, messageId))
            {
                return true;
            }

            logger.Debug("Skipping item: '{0}' due to being in migration history in file: '{1}'", messageId, mboxoPath);
        }
        else
        {
            logger.Debug("Skipping item: '{0}' because it was recorded as an error in file: '{1}'", messageId,  mboxoPath);
        }

        return false;
    }

    /// <summary>
    /// In Labels mode it filters on the label header. Otherwise it filters on the destination
    /// folder set by SetDestination, falling back to the labels when no folder name was set.
    /// </summary>
    private bool SaveItem(IInternalMailMessage message, string messageId)
    {
        bool ret;
        string strV1 = message.FolderName;
        if (_specialFoldersCreate)
        {
            ret = this.MessageIdLookupAppliesLabels(message, messageId);
        }
        else
        {
            string foldertrace = GetMessageTypeLogString(message);
            if (!string.IsNullOrEmpty(strV1))
            {
                logger.Trace("Trying {0}: '{1}' for folder: '{2}'", foldertrace, messageId, strV1);
                ret = MessageIdLookupAppliesDestinationFolder(strV1);
                if (!ret)
                {
                    logger.Trace("Skipping item: '{0}' because it is excluded by path '{1}'", messageId, strV1);
                }
            }
            else
            {
                logger.Trace("Trying {0}: '{1}' by using the labels", foldertrace, messageId);
                ret = this.MessageIdLookupAppliesLabels(message, messageId);
            }
        }

        return ret;
    }

    private bool MessageIdLookupAppliesLabels(IInternalMailMessage message, string messageId)
    {
        // A message with no label header is allowed.
        bool ret = true;
        string folderLabels = message.GetHeaderField(MessageConstants.LABEL_HEADER);
        string foldertrace = GetMessageTypeLogString(message);

        logger.Trace("Trying {0}: '{1}' by using the labels: '{2}'", foldertrace, messageId, folderLabels);
        if (!string.IsNullOrEmpty(folderLabels))
        {
            // Splits on commas and drops empty entries, but leaves entries untrimmed, so " Work"
            // does not equal "Work" in the comparisons.
            List<string> labelsSorted = folderLabels.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            ret = AllowFolderMigration(labelsSorted);
            if (!ret)
            {
                logger.Trace("Skipping item: '{0}' because it is excluded by one of the labels: '{1}'", messageId,  StringUtil.GetListString(labelsSorted));
            }
            else
            {

                logger.Trace("Allowing item: '{0}' because of at least one of the labels: '{1}'", messageId,
                    StringUtil.GetListString(labelsSorted));
            }
        }

        return ret;
    }

    /// <summary>
    /// Precedence runs as follows: a spam label decides alone, then any excluded name rejects, then
    /// the MigrationFolders mode decides. For example, ["Spam","Work"] with GoogleVaultMigrateSpam
    /// off returns false even when "Work" is included. Only the spam check ignores case; the other
    /// comparisons use string.Equals and are case-sensitive.
    /// </summary>
    public bool AllowFolderMigration(List<string> folderNames)
    {
        if (folderNames.Any(f => f.Equals(StandardMessages.GOOGLE_FOLDER_SPAM, StringComparison.OrdinalIgnoreCase)))
        {
            if (_configuration.GoogleVaultMigrateSpam)
            {
                return true;
            }

            return false;
        }

        // Rejects when any label equals any excluded folder.
        if (_configuration.ExcludedFolders.Exists(f => folderNames.Any(a => f.Equals(a))))
        {
            return false;
        }

        // Each mode either returns true or breaks to the final false. A mode with no case here
        // also returns false.
        switch (_configuration.MigrationFolders)
        {
            case MigrationFolders.Default:
                return true;
            // Passes when at least one label is in the included list.
            case MigrationFolders.IncludeFolders:
            {
                if (_configuration.IncludedFolders.Exists(f => folderNames.Any(a => f.Equals(a))))
                {
                    return true;
                }

                break;
            }
            // Passes when no label equals special entry 0.
            case MigrationFolders.FoldersSent:
            {
                if (folderNames.All(x => !x.Equals(_specialFolderNames[0])))
                {
                    return true;
                }

                break;
            }
            // Passes when no label equals special entry 2.
            case MigrationFolders.FoldersReceived:
            {
                if (folderNames.All(x => !x.Equals(_specialFolderNames[2])))
                {
                    return true;
                }

                break;
            }
            // Passes only when no label equals entry 0 or entry 2.
            case MigrationFolders.FoldersSentReceived:
            {
                if (folderNames.All(x => !x.Equals(_specialFolderNames[0])) && folderNames.All(x => !x.Equals(_specialFolderNames[2])))
                {
                    return true;
                }

                break;
            }
            // Passes when any label equals entry 0 or entry 2.
            case MigrationFolders.FoldersMailsSent:
            {
                if (folderNames.Any(x => x.Equals(_specialFolderNames[0])) || folderNames.Any(x => x.Equals(_specialFolderNames[2])))
                {
                    return true;
                }

                break;
            }
            case MigrationFolders.UserMailsReceived:
            {
                // Requires entry 0, none of entries 1, 2 or 3, and fewer than three labels. For
                // example, [entry0, "Work"] passes, while [entry0, "A", "B"] fails on the count.
                if (folderNames.Any(x => x.Equals(_specialFolderNames[0])) && folderNames.All(x => !x.Equals(_specialFolderNames[1])) && folderNames.All(x => !x.Equals(_specialFolderNames[2])) && folderNames.All(x => !x.Equals(_specialFolderNames[3])) && folderNames.Count < 3)
                {
                    return true;
                }

                break;
            }
            case MigrationFolders.UserMailsSent:
            {
                // Mirrors UserMailsReceived with entry 2 required and entries 0, 1 and 3 absent,
                // again with fewer than three labels.
                if (folderNames.Any(x => x.Equals(_specialFolderNames[2])) && folderNames.All(x => !x.Equals(_specialFolderNames[0])) && folderNames.All(x => !x.Equals(_specialFolderNames[1])) && folderNames.All(x => !x.Equals(_specialFolderNames[3])) && folderNames.Count < 3)
                {
                    return true;
                }

                break;
            }
            case MigrationFolders.ExcludeTrash:
            {
                // Passes when no label equals special entry 3.
                if (folderNames.All(x => !x.Equals(_specialFolderNames[3])))
                {
                    return true;
                }

                break;
            }
        }

        return false;
    }

    /// <summary>
    /// Single-folder counterpart of AllowFolderMigration, with the same precedence. Its
    /// UserMailsReceived and UserMailsSent modes only test equality with one entry and have no
    /// count limit.
    /// </summary>
    private bool MessageIdLookupAppliesDestinationFolder(string folderName)
    {
        if (folderName.Equals(StandardMessages.GOOGLE_FOLDER_SPAM, StringComparison.OrdinalIgnoreCase))
        {
            if (this._configuration.GoogleVaultMigrateSpam)
            {
                return true;
            }

            return false;
        }


        // Uses List.Contains, so the excluded-name match is case-sensitive, as in the label
        // version.
        if (_configuration.ExcludedFolders.Contains(folderName))
        {
            return false;
        }

        switch (_configuration.MigrationFolders)
        {
            case MigrationFolders.Default:
                return true;
            case MigrationFolders.IncludeFolders:
            {
                if (_configuration.IncludedFolders.Contains(folderName))
                {
                    return true;
                }

                break;
            }
            case MigrationFolders.FoldersSent:
            {
                if (!folderName.Equals(_specialFolderNames[0]))
                {
                    return true;
                }

                break;
            }
            case MigrationFolders.FoldersReceived:
            {
                if (!folderName.Equals(_specialFolderNames[2]))
                {
                    return true;
                }

                break;
            }
            case MigrationFolders.FoldersSentReceived:
            {
                if (!folderName.Equals(_specialFolderNames[2]) && !folderName.Equals(_specialFolderNames[0]))
                {
                    return true;
                }

                break;
            }
            case MigrationFolders.FoldersMailsSent:
            {
                if (folderName.Equals(_specialFolderNames[0]) || folderName.Equals(_specialFolderNames[2]))
                {
                    return true;
                }

                break;
            }
            case MigrationFolders.UserMailsReceived:
            {
                if (folderName.Equals(_specialFolderNames[0]))
                {
                    return true;
                }

                break;
            }
            case MigrationFolders.UserMailsSent:
            {
                if (folderName.Equals(_specialFolderNames[2]))
                {
                    return true;
                }

                break;
            }
            case MigrationFolders.ExcludeTrash:
            {
                if (!folderName.Equals(_specialFolderNames[3]))
                {
                    return true;
                }

                break;
            }
        }

        return false;
    }

    /// <summary>
    /// Acts only when the cache returns non-empty labels. Cached labels come first, then the
    /// header's labels, and the result is written back to the label header. For example, cache
    /// "Work,&lt;unread&gt;" with header "Inbox" becomes "Work,&lt;unread&gt;,Inbox". IsRead is
    /// then set to false and the header becomes "Work,Inbox".
    /// </summary>
    private void SetMessageLabels(IInternalMailMessage message, string mboxoPath, bool checkLabels, string id)
    {
        string strV1 = null;
        if (checkLabels)
        {
            strV1 = LookupLabelsFromCache(id, mboxoPath);
        }

        if (!string.IsNullOrEmpty(strV1))
        {
            string labelsFromHeaders = message.GetHeaderField(MessageConstants.LABEL_HEADER);
            if (!string.IsNullOrEmpty(labelsFromHeaders))
            {
                strV1 = strV1 + "," + labelsFromHeaders;
            }

            logger.Trace("Using cached labels: '{0}' for: '{1}' from: '{2}'", strV1, message.Id, mboxoPath);
            // unread message logic
            if (-1 < strV1.IndexOf(StandardMessages.GOOGLE_LABEL_UNREAD, StringComparison.OrdinalIgnoreCase))
            {
                // The IndexOf test above ignores case, but this exact match is ordinal. Only an
                // entry with the exact casing marks the message unread and is removed.
                string[] labelSplit = strV1.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (labelSplit.Any(s => s.Equals(StandardMessages.GOOGLE_LABEL_UNREAD)))
                {
                    message.IsRead = false;
                    // remove the unread gmail label if it is present 
                    strV1 = string.Join(",", labelSplit.Where(s => !s.Equals(StandardMessages.GOOGLE_LABEL_UNREAD)));
                }
            }
            // The rewritten list is what SetDestination and MessageIdLookupAppliesLabels read
            // later.
            message.AddHeaderField(MessageConstants.LABEL_HEADER, strV1);
            logger.Trace("Processing labels: '{0}' for: '{1}' from: '{2}'", strV1, message.Id, mboxoPath);
        }
    }

    /// <summary>
    /// The cache key is the raw Message-ID plus the delimiter, without the import name, scoped by
    /// UserId to the import name. It returns null for an empty ID or when no row is found.
    /// </summary>
    private string LookupLabelsFromCache(string id, string mboxoPath)
    {
        if (!string.IsNullOrEmpty(id))
        {
            InternalObjectCache internalObjectCache = new InternalObjectCache(_configuration, null)
            {
                Id = id + MessageConstants.MESSAGE_ID_DELIMITER,
                UserId = _userConfiguration.ImportName
            };
            // Reads only the "Value" column of the matching cache row.
            object value = _dbAccess.LoadSingleValue("Value", internalObjectCache);
            if (value != null)
            {
                logger.Trace("Labels found in local cache: '{0}' for message: '{1}' from: '{2}'", value, id, mboxoPath);
                return value.ToString();
            }
        }

        return null;
    }

    /// <summary>
    /// Sets the destination folder, the well-known folder flags or the labels, depending on the
    /// platform and the configured destination type. Any destination type without a case here
    /// leaves the message unchanged.
    /// </summary>
    private void SetDestination(string archiveFileName, string folderName, IInternalMailMessage archiveMessage)
    {
        // google gmail vault archive support
        if (_configuration.MigrationPlatform == MigrationPlatformExport.Gmail)
        {
            // A chat with a configured chat label goes to that folder and skips all label
            // handling.
            if (archiveMessage.IsChat && !string.IsNullOrEmpty(_configuration.GoogleExportChatsLabel))
            {
                var chatLabel = _configuration.GoogleExportChatsLabel;
                archiveMessage.FolderName = chatLabel;
                return;
            }

            switch (_configuration.GoogleVaultArchiveDestinationFolderType)
            {
                case GoogleVaultArchiveDestinationFolderType.WellKnownFolder:
                {
                    archiveMessage.FolderName = _configuration.GoogleVaultArchiveLabel;
                    break;
                }
                case GoogleVaultArchiveDestinationFolderType.Labels:
                {
                    string strV1 = archiveMessage.GetHeaderField(MessageConstants.LABEL_HEADER);
                    if (!string.IsNullOrEmpty(strV1))
                    {
                        // Each non-empty label is trimmed and tried as a well-known name first. A
                        // match sets a flag such as IsInbox and is not added as a label; any other
                        // label is added untrimmed. The flags are set as the filter runs during
                        // enumeration.
                        foreach (string t in strV1.Split(',').Where(x => !string.IsNullOrEmpty(x) && !this.SetWellKnownFolderName(archiveMessage, x.Trim(), true)))
                        {
                            archiveMessage.AddLabel(t);
                            // A spam label also sets FolderName when spam migration is on, so the
                            // single-folder rules see the spam folder.
                            if (_configuration.GoogleVaultMigrateSpam && t == StandardMessages.GOOGLE_LABEL_SPAM)
                            {
                                // google spam items do not have a FolderName in their parent
                                archiveMessage.FolderName = StandardMessages.GOOGLE_FOLDER_SPAM;
                            }
                            if (this._configuration.MigrateDeletedItemsToLitigationHold && t == MessageConstants.GOOGLE_LABEL_TRASH)
                            {
                                // google trash folder does not have a FolderName in the file header
                                archiveMessage.FolderName = MessageConstants.RECOVERABLE_ITEMS_FOLDER_NAME;
                            }
                        }
                    }

                    break;
                }
            }
        }
        else if (_configuration.MigrationPlatform == MigrationPlatformExport.OneDrive)
        {
            // OneDrive messages only get labels and flags; FolderName is left as it was.
            string labels = archiveMessage.GetHeaderField(MessageConstants.LABEL_HEADER);
            if (!string.IsNullOrEmpty(labels))
            {
                foreach (string label in labels.Split(',').Where(x => !string.IsNullOrEmpty(x) && !this.SetWellKnownFolderName(archiveMessage, x.Trim(), true)))
                {
                    archiveMessage.AddLabel(label);
                }
            }
        }
        else // file system mbox archives
        {
            switch (_configuration.FileSystemArchiveDestinationFolderType)
            {
                case FileSystemArchiveDestinationFolderType.WellKnownFolder:
                {
                    // Every message goes to the one configured folder.
                    archiveMessage.FolderName = _configuration.FileSystemArchiveLabel;
                    break;
                   }
                case FileSystemArchiveDestinationFolderType.Labels:
                {
                    string strV1 = archiveMessage.GetHeaderField(MessageConstants.LABEL_HEADER);
                    if (!string.IsNullOrEmpty(strV1))
                    {
                        foreach (string t in strV1.Split(',').Where(x => !string.IsNullOrEmpty(x)).Where(x => !this.SetWellKnownFolderName(archiveMessage, x.Trim(), true)))
                        {
                            archiveMessage.AddLabel(t);
                        }
                    }

                    break;
                }
                case FileSystemArchiveDestinationFolderType.WellKnownFolderPerArchiveName:
                    // Tries the archive name against the configured special names. For example, an
                    // archive name equal to entry 2 sets IsSent and leaves FolderName unset.
                    if (!this.SetWellKnownFolderName(archiveMessage, archiveFileName))
                    {
                        archiveMessage.FolderName = archiveFileName;
                    }

                    break;
                case FileSystemArchiveDestinationFolderType.WellKnownFolderPerTopFolderName:
                    if (!this.SetWellKnownFolderName(archiveMessage, folderName))
                    {
                        // Backslashes become forward slashes, for example "Archive\Old" becomes
                        // "Archive/Old". TopFolderAndLabels below keeps the name as it is.
                        archiveMessage.FolderName = folderName.Replace('\\', '/');
                    }

                    break;
                case FileSystemArchiveDestinationFolderType.ArchiveNameAndLabels:
                {
                    if (!this.SetWellKnownFolderName(archiveMessage, archiveFileName))
                    {
                        archiveMessage.FolderName = archiveFileName;
                    }

                    // Besides the folder, every message also gets the configured archive label.
                    archiveMessage.AddLabel(_configuration.FileSystemArchiveLabel);
                    break;
                }
                case FileSystemArchiveDestinationFolderType.TopFolderAndLabels:
                {
                    if (!this.SetWellKnownFolderName(archiveMessage, folderName))
                    {
                        archiveMessage.FolderName = folderName;
                    }

                    archiveMessage.AddLabel(_configuration.FileSystemArchiveLabel);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns true and sets one flag when the name is well known, so the caller skips assigning it
    /// as a folder or label. With toUpperCase true it compares with fixed inbox, draft, trash, sent
    /// and star names; otherwise it compares with configured entries 0 to 3. All comparisons ignore
    /// case under the current culture.
    /// </summary>
    private bool SetWellKnownFolderName(IInternalMailMessage archiveMessage, string folderName, bool toUpperCase = false)
    {
        if (toUpperCase)
        {
            if (StandardMessages.INBOX.Equals(folderName, StringComparison.CurrentCultureIgnoreCase))
            {
                archiveMessage.IsInbox = true;
                return true;
            }

            if (StandardMessages.GOOGLE_LABEL_DRAFT.Equals(folderName, StringComparison.CurrentCultureIgnoreCase) ||
                StandardMessages.DRAFT.Equals(folderName, StringComparison.CurrentCultureIgnoreCase))

            {
                archiveMessage.IsDraft = true;
                return true;
            }

            if (StandardMessages.GOOGLE_LABEL_TRASH.Equals(folderName, StringComparison.CurrentCultureIgnoreCase) ||
                StandardMessages.TRASH.Equals(folderName, StringComparison.CurrentCultureIgnoreCase))
            {
                // google trash does not have a folder name header, mark it what it should be
                archiveMessage.IsTrash = true;
                return true;
            }

            if (StandardMessages.GOOGLE_LABEL_SENT.Equals(folderName, StringComparison.CurrentCultureIgnoreCase))

            {
                archiveMessage.IsSent = true;
                return true;
            }

            if (StandardMessages.GOOGLE_LABEL_STAR.Equals(folderName, StringComparison.CurrentCultureIgnoreCase))

            {
                archiveMessage.IsFlagged = true;
                return true;
            }
        }
        else
        {
            // Entries 0 to 3 map to inbox, draft, sent and trash. This is the same order the
            // folder rule methods index.
            if (_specialFolderNames[0].Equals(folderName, StringComparison.CurrentCultureIgnoreCase))

            {
                archiveMessage.IsInbox = true;
                return true;
            }

            if (_specialFolderNames[1].Equals(folderName, StringComparison.CurrentCultureIgnoreCase))

            {
                archiveMessage.IsDraft = true;
                return true;
            }

            if (_specialFolderNames[2].Equals(folderName, StringComparison.CurrentCultureIgnoreCase))

            {
                archiveMessage.IsSent = true;
                return true;
            }

            if (_specialFolderNames[3].Equals(folderName, StringComparison.CurrentCultureIgnoreCase))

            {
                archiveMessage.IsTrash = true;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Performs the import and records the result. If the item is not yet processed, it imports
    /// with retry, saves and increments _importCount. If it is already processed, it records
    /// success-exists. On success it saves the result record, bumps statistics and notifies the
    /// monitor. ImportThreadException propagates; any other exception counts as a failure, saves an
    /// error and returns false.
    /// </summary>
    private bool CheckMigrationHistory(IInternalMailMessage message, string messageId)
    {
        logger.Trace("Inserting new migration history request record");
        ItemResultExport itemResultExport = new ItemResultExport(this._configuration, this._userConfiguration.ImportName);
        bool ret;
        try
        {
            logger.Trace("Setting item result values for message identifier: '{0}'", messageId);
            itemResultExport.Id = messageId;
            itemResultExport.UserId = this._userConfiguration.ImportName;
            itemResultExport.Details = $"{message.EmailDate}, {(message.Subject ?? string.Empty)}";
            itemResultExport.DetailedType = this.GetMessageTypeLogString(message);
            // Starts as true so the already-processed path also counts as success.
            ret = true;
            MessageImporter import = new MessageImporter(_configuration, this._userConfiguration, messageId, MessageType.Message);
            try
            {
                if (!import.ItemHasBeenProcessed(this._userConfiguration.ImportName))
                {
                    if (import.ImportWithRetry(message, _statistics, 0))
                    {
                        if (import.Save(true, null))
                        {
                            // Counted only when both the import and the save succeed.
                            this._importCount += 1;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else
                    {
                        ret = false;
                    }
                }
                else
                {
                    itemResultExport.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                    // The reason text differs for chat and email items.
                    itemResultExport.Reason = message.IsChat ? "Migration already queued for processing migration for exported item" : "Migration in queue already proccessing migration request for exported item";
                }

                if (ret)
                {
                    // The result record is saved only on success. The failure paths leave it to be
                    // saved by the catch block or not at all.
                    itemResultExport.Save(true);
                    if (message.IsChat)
                    {
                        _statistics.ChatMessageExportSuccess++;
                    }
                    else
                    {
                        _statistics.EmailExportSuccess++;
                    }

                    if (this._monitor != null)
                    {
                        // Reports the imported size of the message to the monitor after the result
                        // is recorded.
                        _monitor.CheckImport(messageId, import.OriginalSize, this._statistics, MessageType.Message, null);
                    }
                }
                // Returned from inside the try, so the finally below still disposes the importer
                // on every path.
                return ret;
            }
            finally
            {
                if (import != null)
                {
                    import.Dispose();
                }
            }
        }
        catch (ImportThreadException)
        {
               // Rethrown unchanged, so it is neither counted as an item failure nor saved as an
               // item error.
               throw;
        }
        catch (Exception ex)
        {
            if (message.IsChat)
            {
                _statistics.ChatMessageExportFailure++;
            }
            else
            {
                _statistics.EmailExportFailure++;
            }

            // The error is saved against the same result record, with Chat or Message as its type.
            ItemExporterBase.SaveItemError(itemResultExport, messageId, GetMessageType(message), ex, null);
        }

        return false;
    }

    private string GetMessageTypeLogString(IInternalMailMessage message)
    {
        // Gives "Chat" for chats and "Message" otherwise, for logs and result records.
        return Enum.GetName(typeof(MessageType), GetMessageType(message));
    }

    private MessageType GetMessageType(IInternalMailMessage message)
    {
        return message.IsChat ? MessageType.Chat : MessageType.Message;
    }
}
