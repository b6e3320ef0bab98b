/*
 * Imports chat space messages into Google Chat for one migration user. The constructor opens three
 * per-user SQLite-backed tables and one emoji table, loads cached user and group ids through the
 * admin service, builds the document mapping repository and message builder, picks a lock manager,
 * and fills the custom emoji cache under a named mutex. Derived importers resolve the sender with
 * GetSenderService, skip already-migrated messages with TryHandleExistingMessage, and rewrite
 * text, attachments and quote metadata with ImportMessage. Once a message exists they can call
 * AddReactions and RecordQuotedMessage. A quoted message is only linked if RecordQuotedMessage ran
 * for it before the quoting message goes through ImportMessage.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.MaaS;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.Import.Spaces;
using MelveVia.Migrate.Migration.Google.Import.Spaces.Interfaces;

using Google.Apis.HangoutsChat.v1.Data;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Message = Google.Apis.HangoutsChat.v1.Data.Message;

using MelveVia.Migrate.Migration.Google.HangoutsApi;

internal abstract partial class SpaceImporterBase
{
    /// <summary>
    /// Every instance writes to the one logger named "GoogleSpacesImporter".
    /// </summary>
    private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("GoogleSpacesImporter");

    private readonly IDbAccess _dbAccess;
    protected readonly Dictionary<string, string> UserEmailIds;
    protected readonly IDictionary<string, string> CachedGroupIds;
    protected readonly Dictionary<string, string> ExportUserEmailIds;
    /// <summary>
    /// Keys are compared without regard to case. The dictionary holds sender services keyed by user
    /// email and also download services keyed as "&lt;spaceName&gt;-Export" by DownloadAttachment.
    /// A lookup by email can never hit a download entry unless an email happens to match that form.
    /// </summary>
    protected readonly Dictionary<string, IGoogleHangoutsServiceWrapper> ServicesByEmail = new Dictionary<string, IGoogleHangoutsServiceWrapper>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Serialises GetAttachmentFolder so that parallel uploads do not each create their own copy of
    /// the attachments folder.
    /// </summary>
    private readonly object _folderLock = new object();
    /// <summary>
    /// Download services keyed by space name and created lazily in GetMessageAttachmentStream. This
    /// is a plain dictionary with no locking.
    /// </summary>
    private readonly Dictionary<string, GoogleDriveDownloadService> _downloadServices = new Dictionary<string, GoogleDriveDownloadService>();
    /// <summary>
    /// Custom emojis keyed by emoji name. Its table name is fixed, not built from the user and
    /// import name like the other three tables. LoadCustomEmojis fills it and AddReactions reads
    /// it.
    /// </summary>
    private readonly SqliteBackedDictionary<CustomEmoji> _customEmojiCache;
    protected readonly Configuration Configuration;
    /// <summary>
    /// Maps a message identifier to the Google message already created for it.
    /// TryHandleExistingMessage and TryGetExistingAttachment read it to decide whether to skip a
    /// message.
    /// </summary>
    protected readonly SqliteBackedDictionary<Message> ExistingMessages;
    /// <summary>
    /// Maps a source message id to the created message's name and last update time.
    /// RecordQuotedMessage writes it, and CreateMessageBuilderMessageFromHangoutsMessage reads it
    /// to fill in quote metadata.
    /// </summary>
    private SqliteBackedDictionary<InternalQuotedMessageMetadata> _messagesTable;
    /// <summary>
    /// Attachment folder id per resolved user email, so each user's "Migrated Chat Attachments"
    /// folder is looked up or created only once per importer.
    /// </summary>
    protected ConcurrentDictionary<string, string> AttachmentFolderIds = new ConcurrentDictionary<string, string>();
    protected ConcurrentDictionary<string, GoogleDriveFileImporter> UserContexts = new ConcurrentDictionary<string, GoogleDriveFileImporter>();
    protected readonly IInternalObjectLoader ObjectLoader;
    protected readonly IGlobalLockManager LockManager;
    protected readonly SqliteBackedDictionary<string> MessageThreadIdMap;
    protected readonly Dictionary<string, List<InternalDocumentRecord>> DocumentRecordsByKey = new Dictionary<string, List<InternalDocumentRecord>>();
    protected readonly IImportSpaceMessageBuilder MessageBuilder;
    protected readonly UserConfiguration UserConfig;
    protected readonly string ImportName;
    protected readonly IUserStatistics UserStatistics;
    /// <summary>
    /// Replaced for each space by LoadSpaceMapping and persisted by SaveSpaceMapping.
    /// </summary>
    protected InternalSpaceToSpaceMapping SpaceMapping = new InternalSpaceToSpaceMapping();
    private readonly IInternalDocumentMappingRepository _documentMappingRepository;

    protected SpaceImporterBase(Configuration configuration, UserConfiguration user, IUserStatistics userStatistics)
    {
        // All three arguments are checked before any table or service is created, so a null
        // argument throws before anything is opened.
        ThrowIf.Argument.IsNull(configuration, "configuration");
        ThrowIf.Argument.IsNull(user, "user");
        ThrowIf.Argument.IsNull(userStatistics, "userStatistics");

        Configuration = configuration;
        UserStatistics = userStatistics;
        UserConfig = user;
        ImportName = user.ImportName;

        // The three per-user tables get names built from the user, a fixed suffix and the import
        // name. All three set CacheSize to 0.
        MessageThreadIdMap = new SqliteBackedDictionary<string>(Configuration, ImportName,
            GoogleSpacesHelper.BuildSqliteBackedDictionaryName(user, "MessageThreadIdMap", ImportName), false, null)
        {
            CacheSize = 0
        };

        _messagesTable = new SqliteBackedDictionary<InternalQuotedMessageMetadata>(Configuration, ImportName,
            GoogleSpacesHelper.BuildSqliteBackedDictionaryName(user, "_messageNameIdMap", ImportName), false, null)
        {
            CacheSize = 0
        };

        ExistingMessages = new SqliteBackedDictionary<Message>(Configuration, ImportName,
            GoogleSpacesHelper.BuildSqliteBackedDictionaryName(user, "ExistingMessages", ImportName), false, null)
        {
            CacheSize = 0
        };

        // Created before LoadCustomEmojis runs at the end of the constructor, which needs it.
        _customEmojiCache = new SqliteBackedDictionary<CustomEmoji>(Configuration, "_customEmojis", true);

        // The admin service is for the import domain. UserEmailIds drives sender lookup in
        // GetSenderService and the mention conversion on message text.
        var adminService = GoogleAdminServiceFactory.GetAdminService(Configuration, Configuration.GMailDomain, Configuration.GMailAdminName, false);
        UserEmailIds = adminService.LoadActiveCachedUsersEmailAndId(null, true);
        // Only the group id map is kept; the out HashSet is discarded.
        adminService.LoadCachedGroups(ImportName, CancellationToken.None, out HashSet<string> _, out CachedGroupIds, null);

        // Export-side user ids are loaded only on the Export platform. Otherwise
        // ExportUserEmailIds stays null and is passed as null to ConvertUserMentions.
        if (Configuration.MigrationPlatform == MigrationPlatformExport.Export)
        {
            ExportUserEmailIds = GoogleAdminServiceFactory.GetAdminService(configuration, configuration.ExportDomain, configuration.GoogleExportAdminName, true)
                .LoadActiveCachedUsersEmailAndId(null, true);
        }

        ObjectLoader = new InternalObjectLoader();
        _documentMappingRepository = new RepositoryFactoryPostgre().BuildIInternalDocumentMappingRepository(configuration.SqlConnectionString, configuration.ImportDomain);
        MessageBuilder = new ImportSpaceMessageBuilder(Configuration, ImportName, _documentMappingRepository, null);

        // Uses an in-process lock manager on a single server, and a Redis-backed one when the
        // migration runs across several servers.
        if (!Configuration.MultiServerMigration)
        {
            LockManager = new GlobalLockManager();
        }
        else
        {
            LockManager = new RedisLockManager(Configuration);
        }

        _dbAccess = DbAccessFactory.Create(Configuration, typeof(InternalSpaceToSpaceMapping), ImportName, true, true, false);
        // The schema is checked here, before LoadSpaceMapping or SaveSpaceMapping can touch the
        // database.
        _dbAccess.CheckSchema();

        // Emojis are listed with a service built for the admin account.
        LoadCustomEmojis(new GoogleHangoutsServiceWrapper(configuration, configuration.GMailAdminName, false, false, false, true));
    }

    public abstract void ProcessPair(string first, string second);

    public abstract UploadState UploadAttachment(InternalSpaceMessageAttachment attachment, string spaceName, Stream attachmentStream,
        GoogleDriveFileImporter fileImporter, string chatOwner, IGoogleHangoutsServiceWrapper googleHangoutsServiceWrapper);

    /// <summary>
    /// 	Adds the reactions for the specified message.
    /// </summary>
    /// <param name="internalSpaceMessage">The message.</param>
    /// <param name="messageIdentifier">The message identifier</param>
    /// <param name="message">The message.</param>
    protected void AddReactions(InternalSpaceMessage internalSpaceMessage, string messageIdentifier,
        Google.Apis.HangoutsChat.v1.Data.Message message)
    {
        // A non-null empty reaction list returns at once with no log. A null list passes this
        // check and is logged further down, after the identifier and message checks.
        if (internalSpaceMessage.Reactions != null && !internalSpaceMessage.Reactions.Any())
        {
            return;
        }

        if (string.IsNullOrEmpty(messageIdentifier))
        {
            Logger.Trace("Unable to add reactions for message because messageIdentifier is null or empty");
            return;
        }

        if (message == null)
        {
            Logger.Trace("Unable to add reactions for message with internal Id {messageIdentifier} because message is null", messageIdentifier);
            return;
        }

        if (internalSpaceMessage.Reactions == null)
        {
            Logger.Trace("Unable to add reactions for message with internal Id {messageIdentifier} because reactions are null", messageIdentifier);
            return;
        }

        // Reactions are grouped by email, so all of one user's reactions are created one after
        // another, through the same cached service.
        foreach (var reactions in internalSpaceMessage.Reactions.GroupBy(r => r.Email))
        {
            if (reactions == null)
            {
                Logger.Trace("Unable to add reaction for message with internal Id {messageIdentifier} because reaction is null", messageIdentifier);
                continue;
            }

            foreach (var reaction in reactions)
            {
                try
                {
                    if (reaction == null)
                    {
                        Logger.Trace("Unable to add reaction for message with internal Id {messageIdentifier} because internalSpaceReaction is null", messageIdentifier);
                        continue;
                    }

                    // A reactor with no cached service is skipped silently. Only users already put
                    // into ServicesByEmail, for example by GetSenderService, can have their
                    // reactions recreated.
                    if (!ServicesByEmail.TryGetValue(reaction.Email, out var senderService))
                    {
                        continue;
                    }

                    // A user who resolves to a bot service gets their reaction skipped rather than
                    // created under the bot.
                    if (senderService.IsBot)
                    {
                        Logger.Trace("Unable to resolve sender service for user {email}. Skipping reaction for internalSpaceMessage with internal Id {messageIdentifier}", senderService.UserEmail, messageIdentifier);
                        continue;
                    }

                    Google.Apis.HangoutsChat.v1.Data.Emoji googleEmoji;

                    // An empty Unicode value selects the custom emoji path. The emoji name is
                    // looked up in _customEmojiCache, and if it is found the Google emoji carries
                    // the cached CustomEmoji.
                    if (String.IsNullOrEmpty(reaction.Emoji?.Unicode))
                    {
                        googleEmoji = new Google.Apis.HangoutsChat.v1.Data.Emoji();

                        CustomEmoji customEmoji = null;
                        if (reaction != null)
                        {
                            if (reaction.Emoji?.InternalCustomEmoji?.EmojiName != null)
                            {
                                // A name missing from the cache skips the reaction with no log. A
                                // null name leaves customEmoji null, and the next check logs and
                                // skips it.
                                if (!_customEmojiCache.TryGetValue(reaction?.Emoji?.InternalCustomEmoji?.EmojiName, out customEmoji))
                                {
                                    continue;
                                }
                            }
                        }

                        if (customEmoji == null)
                        {
                            Logger.Trace("Custom emoji {emojiName} not found for user {email}. Skipping reaction for internalSpaceMessage with internal Id {messageIdentifier}", reaction?.Emoji?.InternalCustomEmoji?.EmojiName, reaction?.Email, messageIdentifier);
                            continue;
                        }

                        googleEmoji.CustomEmoji = customEmoji;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(reaction.Emoji.Unicode))
                        {
                            continue;
                        }
                        googleEmoji = new Google.Apis.HangoutsChat.v1.Data.Emoji() { Unicode = reaction.Emoji.Unicode };
                    }

                    var reactionToCreate = new Google.Apis.HangoutsChat.v1.Data.Reaction { Emoji = googleEmoji };

                    // The reaction is created through the reacting user's own service on the
                    // created message's resource name. The surrounding try/catch logs a failure
                    // and moves on to the next reaction.
                    senderService.CreateSpaceMessageReaction(reactionToCreate, message.Name);
                }
                catch (Exception exception)
                {
                    Logger.Warn("Failed to add reaction for message with internal Id {messageIdentifier} for user {email}. The message was : {ExMessage}", messageIdentifier, reaction?.Email, exception.Message);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first recorded mapping for the attachment's resource name, or null. Null comes
    /// back when domain-wide transfer is on, when document ids are not recorded, or when the lookup
    /// throws, which is logged as an error.
    /// </summary>
    private InternalDocumentRecord TryGetExistingMigratedDocument(InternalSpaceMessageAttachment attachment)
    {
        if (Configuration.GoogleDomainWideTransferImport)
        {
            return null;
        }

        if (!Configuration.RecordDocumentIds)
        {
            return null;
        }

        try
        {
            var documentRecords = _documentMappingRepository.TryFindExistingMigratedDocument(
                InternalDocumentRecord.TryFindExistingMigratedDocumentConditions(attachment.ResourceName));

            return documentRecords?.FirstOrDefault();
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "Error loading document records for user with Id. The message was : {ExMessage}", exception.Message);
        }

        return null;
    }

    private void LoadCustomEmojis(IGoogleHangoutsServiceWrapper googleHangoutsServiceWrapper)
    {
        // The mutex name holds the import domain, so importers for the same domain do not list and
        // insert emojis at the same time.
        MutexLocker.LockAndExecute(() =>
        {
            Logger.Trace("Load custom emojis");

            // Any entry already present skips the listing entirely. The cache is filled once here
            // and is not refreshed.
            if (_customEmojiCache.Any())
            {
                return;
            }

            Logger.Trace("List custom emojis");

            var customEmojis = new List<CustomEmoji>();
            // A failed listing is logged and leaves the list empty, so nothing is added. The cache
            // stays empty, and the next constructor for this domain tries again.
            try
            {
                customEmojis = googleHangoutsServiceWrapper.ListCustomEmojis();
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to load custom emojis. The error was: {ExMessage}", exception.Message);
            }

            foreach (var customEmoji in customEmojis)
            {
                // When two emojis share a name, the first one listed is kept.
                if (!_customEmojiCache.ContainsKey(customEmoji.EmojiName))
                {
                    _customEmojiCache.Add(customEmoji.EmojiName, customEmoji);
                }
            }

            Logger.Trace("List custom emojis count {Count}", _customEmojiCache.Count);
        }, "SpaceEmoji" + Configuration.ImportDomain, -1);
    }

    protected void SaveSpaceMapping()
    {
        _dbAccess.Save(SpaceMapping, true, null);
    }

    protected void LoadSpaceMapping(string spaceId)
    {
        // A fresh mapping is assigned before the lookup, so a space with no stored mapping starts
        // empty instead of carrying over the previous space's data.
        SpaceMapping = new InternalSpaceToSpaceMapping();

        //Lets try and load data if we have processed the item before
        string mappingId = GoogleSpacesHelper.GetSpaceToSpaceMappingId(_dbAccess, spaceId, ImportName);

        if (string.IsNullOrEmpty(mappingId))
        {
            return;
        }

        // When a mapping id exists but its record cannot be loaded, the method throws rather than
        // carrying on with an empty mapping.
        if (!_dbAccess.Load(SpaceMapping, mappingId))
        {
            throw new DatabaseException("Unable to load space with ID " + mappingId + " from the database, check your database infrastructure");
        }

        Logger.Trace("Loaded: {InternalSpaceToSpaceMapping}", SpaceMapping.ToString());
    }

    /// <summary>
    /// Returns true when the message identifier is already in ExistingMessages. It then records an
    /// "Already Exists" success for the message and a result for each attachment through
    /// TryGetExistingAttachment. Returns false, with existingMessage null, when the message still
    /// has to be imported.
    /// </summary>
    protected bool TryHandleExistingMessage(InternalSpaceMessage internalSpaceMessage, string messageIdentifier,
        string spaceName, out Message existingMessage)
    {
        if (!ExistingMessages.TryGetValue(messageIdentifier, out existingMessage)) return false;

        Logger.Trace("Message with id {messageIdentifier} already exists in space with id {spaceName}. Skipping",
            messageIdentifier, spaceName);
        ItemResult.SaveChatMessageImportResult(Configuration, UserStatistics,
            GoogleSpacesHelper.BuildRecordId(internalSpaceMessage.Id, ImportName),
            ImportName, "Already Exists", null, ItemResult.RESULT_SUCCESS_EXISTS);

        if (internalSpaceMessage.Attachments == null || !internalSpaceMessage.Attachments.Any())
        {
            return true;
        }

        foreach (var attachment in internalSpaceMessage.Attachments)
        {
            TryGetExistingAttachment(attachment, messageIdentifier);
        }
        return true;
    }

    protected UploadState UploadAttachmentDocument(InternalSpaceMessageAttachment attachment, Stream chatAttachmentStream,
        UploadState result, GoogleDriveFileImporter googleServicesForUser, bool isTeamDrive, string chatOwner)
    {
        // The folder id is cached per resolved email. If two threads miss at once, both go through
        // the locked GetAttachmentFolder, and TryAdd keeps the id stored first.
        if (!AttachmentFolderIds.TryGetValue(googleServicesForUser.GetResolvedUserEmail(), out var attachmentFolderId))
        {
            attachmentFolderId = GetAttachmentFolder(UserStatistics, googleServicesForUser.GetResolvedUserEmail(), "Migrated Chat Attachments", googleServicesForUser, isTeamDrive);
            AttachmentFolderIds.TryAdd(googleServicesForUser.GetResolvedUserEmail(), attachmentFolderId);
        }

        // A missing folder id, including null from GetAttachmentFolder when no importer was given,
        // stops the upload with a GoogleImporterException.
        if (string.IsNullOrEmpty(attachmentFolderId))
        {
            throw new GoogleImporterException(
                "Chat attachments folder could not be created for user " + googleServicesForUser.GetResolvedUserEmail() + ". Please check the configuration and permissions.");
        }

        // An extension is derived only when the content type is empty. In every other case it is
        // an empty string, so FileName equals the attachment's file name.
        var extractionExtension = string.IsNullOrEmpty(attachment.ContentType)
            ? StringUtil.GetExtensionFromMimeType(attachment.FileName)
            : string.Empty;

        var internalDocument = new InternalDocument(Configuration, googleServicesForUser.GetUserId(), null)
        {
            Id = attachment.ResourceName + "_" + googleServicesForUser.GetResolvedUserEmail(),
            Title = attachment.FileName,
            FolderNames = new List<string> { "Migrated Chat Attachments" },
            OriginalLocation = attachment.ResourceName,
            OriginalUriLocation = $"https://drive.google.com/open?id={attachment.ResourceName}",
            IsFolder = false,
            Created = DateTimeUtility.EpochTime,
            LastModified = DateTimeUtility.EpochTime,
            MimeType = attachment.ContentType,
            Extension = extractionExtension,
            ParentFolders = new List<string> { attachmentFolderId },
            FileName = attachment.FileName + extractionExtension,
            AclList = new List<AclItem>(),
            StreamType = DocumentLocationType.None,
            FileBytes = Array.Empty<byte>(),
            FailedItemRetry = null
        };

        // The document record is saved before the upload.
        internalDocument.Save(true);

        var savedFileId = googleServicesForUser.ImportDocument(internalDocument, chatAttachmentStream, UserStatistics, null, null,
            googleServicesForUser.GetResolvedUserEmail(), false, false, true, false, false, false);

        var uploadState = new UploadState();
        uploadState.SetUploadedDocument(new UploadedDocument
        {
            DocumentUri = $"https://drive.google.com/open?id={savedFileId}",
            FileName = internalDocument.FileName,
            Id = savedFileId
        });

        return uploadState;
    }

    private Stream GetMessageAttachmentStream(InternalSpaceMessageAttachment attachment, string spaceName)
    {
        // One download service per space name is created on first use and reused for later
        // attachments in the same space.
        if (!_downloadServices.TryGetValue(spaceName, out var downloadService))
        {
            downloadService = new GoogleDriveDownloadService(Configuration,
                new GoogleServiceFactory(Configuration).Drive(spaceName, true, AdminPermissionType.Default), UserConfig, ImportName, spaceName, true);
            _downloadServices.Add(spaceName, downloadService);
        }

        using (var disposableStream = downloadService.CreateSourceStream(null))
        {
            var isTeamDrive = UserConfig.ExportObjectType == UserType.TeamDrive;
            var internalDocument = new InternalDocument(Configuration, ImportName, null)
            {
                OriginalLocation = attachment.ResourceName,
                MimeType = attachment.ContentType,
                Id = GoogleSpacesHelper.BuildRecordId(attachment.ResourceName, ImportName),
                Title = attachment.FileName,
                FileName = attachment.FileName,
                IsTeamDriveItem = isTeamDrive,
            };

            // The stream is requested with both numeric arguments set to zero.
            var stmInner = disposableStream.Stream(internalDocument, 0L, 0L);
            // The file name and MIME type the document holds after the Stream call are copied back
            // onto the attachment, so later steps use those values.
            attachment.FileName = internalDocument.FileName;
            attachment.ContentType = internalDocument.MimeType;
            return stmInner;
        }
    }

    private Stream DownloadAttachment(InternalSpaceMessageAttachment attachment, string spaceName)
    {
        // Using a "Bot" for download access to all chats.
        var userAndDirection = $"{spaceName}-{Direction.Export}";
        if (!ServicesByEmail.TryGetValue(userAndDirection, out var googleHangoutsService))
        {
            // The service created for the space is cached under the composed key, so later
            // attachments from the same space reuse it.
            googleHangoutsService = new GoogleHangoutsServiceWrapper(Configuration, spaceName, true, false, false, false);
            ServicesByEmail.Add(userAndDirection, googleHangoutsService);

            // The asynchronous download is run synchronously, and the stream it returns is handed
            // to the caller.
            return TaskHelper.ExecuteSyncTask(async () =>
                await googleHangoutsService.DownloadAttachment(attachment.ResourceName) ?? null);
        }

        return TaskHelper.ExecuteSyncTask(async () => await googleHangoutsService.DownloadAttachment(attachment.ResourceName) ?? null);
    }

    private void TryGetExistingAttachment(InternalSpaceMessageAttachment attachment, string messageIdentifier)
    {
        // Records a result for one attachment of a skipped message. It is a failure only when the
        // stored message has an attachment list with zero entries. A stored message whose
        // attachment list is null, or an identifier not in the table, records "Already Exists".
        if (ExistingMessages.TryGetValue(messageIdentifier, out var existingMessage))
        {
            if (existingMessage is { Attachment.Count: 0 })
            {
                ItemResult.SaveOtherImportResult(Configuration, UserStatistics, GoogleSpacesHelper.BuildRecordId(attachment.Name, ImportName),
                    ImportName, "Message Attachment Failed", null, ItemResult.RESULT_FAILURE);
                return;
            }

            ItemResult.SaveOtherImportResult(Configuration, UserStatistics,
                GoogleSpacesHelper.BuildRecordId(attachment.Name, ImportName), ImportName,
                "Message Attachment Already Exists", null, ItemResult.RESULT_SUCCESS_EXISTS);
            return;
        }

        ItemResult.SaveOtherImportResult(Configuration, UserStatistics,
            GoogleSpacesHelper.BuildRecordId(attachment.Name, ImportName), ImportName,
            "Message Attachment Already Exists", null, ItemResult.RESULT_SUCCESS_EXISTS);
    }

    private string GetAttachmentFolder(IUserStatistics migrationUserStatistics, string chatOwner, string folderName, GoogleDriveFileImporter googleServices, bool isTeamDrive)
    {
        // Remember to lock access as everything is multithreaded so duplicate folders may be created
        lock (_folderLock)
        {
            // We need to create the appropriate file for Google Chat Attachments
            var folder = GoogleSpacesHelper.BuildChatAttachmentFolder(Configuration, chatOwner, folderName);

            Logger.Debug("Google Chat Attachments Folder being processed :{chatOwner}, FolderId :{folderId}", chatOwner, folder.Id);

            // A null importer makes the method return null without importing anything.
            return googleServices?.ImportDocument(folder, null, migrationUserStatistics, null, null, chatOwner, false, true, true, isTeamDrive, false, true);
        }
    }

    private ItemExportState DownloadMessageAttachmentForUser(SpaceMessageImportRecord importRecord)
    {
        // Decides how one attachment is carried over. Outcomes are a reused mapping, the source id
        // kept under domain-wide transfer, a recorded failure, a native Chat attachment reference,
        // or an uploaded Drive link. Any non-empty last message becomes a line of the message
        // text.
        var internalSpaceMessageAttachment = importRecord.GetAttachment();

        // The space id slot carries the sender's email (see SetSpaceId in the caller). A sender
        // equal to "External/Anonymous User" goes to the unsupported branch at the end.
        if (!"External/Anonymous User".Equals(importRecord.GetSpaceId(), StringComparison.OrdinalIgnoreCase))
        {
            //We need to check if we have already migrated the document before we try to do it
            if (!Configuration.GoogleDomainWideTransferImport)
            {
                // With domain-wide transfer off, a recorded mapping is reused. Its destination
                // location becomes the link appended to the message, and nothing is uploaded.
                var existingDocument = TryGetExistingMigratedDocument(internalSpaceMessageAttachment);

                if (existingDocument != null)
                {
                    ItemResult.SaveOtherImportResult(Configuration, UserStatistics,
                            GoogleSpacesHelper.BuildRecordId(internalSpaceMessageAttachment.Name, ImportName),
                            ImportName, "Message Attachment Created, found in drive mappings", null, ItemResult.RESULT_SUCCESS);

                    var itemToReturn = new ItemExportState();
                    itemToReturn.SetDocumentRecord(existingDocument);
                    itemToReturn.SetIsComplete(true);
                    itemToReturn.SetLastMessage(existingDocument.DestinationLocation);
                    return itemToReturn;
                }
            }
            else if (internalSpaceMessageAttachment.Source == SpaceAttachmentTypeEnum.Drive)
            {
                ItemResult.SaveOtherImportResult(Configuration, UserStatistics,
                    GoogleSpacesHelper.BuildRecordId(internalSpaceMessageAttachment.Name, ImportName),
                    ImportName, "Message Attachment Created, domain wide transfer enabled. Using source id as destination id", null, ItemResult.RESULT_SUCCESS);
                var itemToReturn = new ItemExportState();
                itemToReturn.SetDocumentRecord(new InternalDocumentRecord() { DestinationId = internalSpaceMessageAttachment.ResourceName });
                itemToReturn.SetIsComplete(true);
                itemToReturn.SetLastMessage($"https://drive.google.com/file/d/{internalSpaceMessageAttachment.ResourceName}/edit");
                return itemToReturn;
            }

            // The IsDirect slot carries the caller's isTeamDrive flag. Drive attachments fail when
            // it is false, and also when it is true and the chat service is not a bot.
            if (!importRecord.GetIsDirect())
            {
                if (internalSpaceMessageAttachment.Source == SpaceAttachmentTypeEnum.Drive)
                {
                    ItemResult.SaveOtherImportResult(Configuration, UserStatistics,
                            GoogleSpacesHelper.BuildRecordId(internalSpaceMessageAttachment.Name, ImportName),
                            ImportName, Configuration.GMailAdminName + " can not create Shared Drives, attachment will not be migrated", null, ItemResult.RESULT_FAILURE);
                    var document = new ItemExportState();
                    document.SetIsComplete(true);
                    document.SetLastMessage("Missing attachment");
                    return document;
                }
            }
            else if (internalSpaceMessageAttachment.Source == SpaceAttachmentTypeEnum.Drive && !importRecord.GetChatService().IsBot)
            {
                ItemResult.SaveOtherImportResult(Configuration, UserStatistics,
                        GoogleSpacesHelper.BuildRecordId(internalSpaceMessageAttachment.Name, ImportName),
                        ImportName, "Document could not be found via document mappings", null, ItemResult.RESULT_FAILURE);
                var document = new ItemExportState();
                document.SetIsComplete(true);
                document.SetLastMessage("Missing attachment");
                return document;
            }

            // Other attachments are prepared for upload. A result can carry an attachment data
            // ref, which becomes a native Chat attachment with no text line, or an uploaded
            // document, whose link is added to the text.
            var preparationResult = PrepareAttachmentUpload(internalSpaceMessageAttachment, importRecord.GetThreadKey(), importRecord.GetItemInfo(),
                importRecord.GetSpaceId(), importRecord.GetSenderId(), importRecord.GetChatService());

            if (preparationResult?.GetAttachmentDataRef() != null)
            {
                var exportState = new ItemExportState();
                var uploadState = new UploadState();
                uploadState.SetAttachmentDataRef(preparationResult.GetAttachmentDataRef());
                exportState.SetCursor(uploadState);
                exportState.SetIsComplete(true);
                return exportState;
            }

            if (preparationResult?.GetUploadedDocument() != null)
            {
                var result = new ItemExportState();
                result.SetDocumentRecord(new InternalDocumentRecord() { DestinationId = preparationResult.GetUploadedDocument().Id, DestinationLocation = preparationResult.GetUploadedDocument()?.DocumentUri });
                result.SetIsComplete(true);
                result.SetLastMessage(preparationResult.GetUploadedDocument()?.DocumentUri);
                return result;
            }
        }
        else
        {
            // The HasMore slot carries the message's IsAnonymous flag. True picks the anonymous
            // wording, while false or null picks the external wording.
            var isAnonymousUser = importRecord.GetHasMore();
            var failureMessage = isAnonymousUser.HasValue && isAnonymousUser.Value
                ? "Attachments are not supported for anonymous users"
                : "Attachments are not supported for external users";

            ItemResult.SaveOtherImportResult(Configuration, UserStatistics,
                    GoogleSpacesHelper.BuildRecordId(internalSpaceMessageAttachment.Name, ImportName),
                    ImportName, failureMessage, null, ItemResult.RESULT_FAILURE);

            var itemToReturn = new ItemExportState();
            itemToReturn.SetHasPendingItems(true);
            itemToReturn.SetIsComplete(true);
            itemToReturn.SetLastMessage("Missing external/anonymous attachment");
            return itemToReturn;
        }

        // Reached when preparation gives neither a data ref nor a document. The state is complete
        // with no last message, so nothing is added to the text.
        var completed = new ItemExportState();
        completed.SetHasPendingItems(false);
        completed.SetIsComplete(true);
        return completed;
    }

    protected IGoogleHangoutsServiceWrapper GetSenderService(InternalSpaceMessage internalSpaceMessage)
    {
        // The cached service is used first. If it is missing, the cache is initialised for this
        // one sender from UserEmailIds and checked again.
        if (ServicesByEmail.TryGetValue(internalSpaceMessage.Sender, out var googleHangoutsService))
        {
            return googleHangoutsService;
        }

        GoogleSpacesHelper.InitialiseServicesCacheFromEmails(ServicesByEmail, UserEmailIds, [internalSpaceMessage.Sender], Configuration);

        if (ServicesByEmail.TryGetValue(internalSpaceMessage.Sender, out googleHangoutsService))
        {
            return googleHangoutsService;
        }

        var email = internalSpaceMessage.Sender;

        // The domain-replaced address is used only in the failure text; both lookups used the
        // original sender.
        DomainReplacer.ReplaceDomainAddreses(ref email, DomainReplacementType.Default, Configuration, null);

        // An unresolved sender is recorded as a failed message. Each attachment is recorded as
        // failed too, and null is returned.
        ItemResult.SaveChatMessageImportResult(Configuration, UserStatistics,
        GoogleSpacesHelper.BuildRecordId(internalSpaceMessage.Id, ImportName),
        ImportName, "User '" + email + "' could not be found after address replacements.", null, ItemResult.RESULT_FAILURE);

        if (internalSpaceMessage.Attachments == null || !internalSpaceMessage.Attachments.Any())
        {
            return null;
        }

        foreach (var attachment in internalSpaceMessage.Attachments)
        {
            ItemResult.SaveOtherImportResult(Configuration, UserStatistics,
               GoogleSpacesHelper.BuildRecordId(attachment.Name, ImportName),
               ImportName, "Message Attachment Failed", null, ItemResult.RESULT_FAILURE);
        }

        return null;
    }

    protected ItemExportState ImportMessage(InternalSpaceMessage internalSpaceMessage,
        string spaceName, Google.Apis.HangoutsChat.v1.Data.Message googleMessageObject, IGoogleHangoutsServiceWrapper googleHangoutsServiceWrapper, bool isTeamDrive,
        GoogleDriveFileImporter googleServicesForUserNonDomainWide)
    {
        // Delegates unchanged to the builder method below.
        return CreateMessageBuilderMessageFromHangoutsMessage(internalSpaceMessage, spaceName, googleMessageObject, googleHangoutsServiceWrapper, isTeamDrive, googleServicesForUserNonDomainWide);
    }

    private ItemExportState CreateMessageBuilderMessageFromHangoutsMessage(InternalSpaceMessage internalSpaceMessage,
        string spaceName, Google.Apis.HangoutsChat.v1.Data.Message googleMessageObject, IGoogleHangoutsServiceWrapper googleHangoutsServiceWrapper, bool isTeamDrive,
        GoogleDriveFileImporter googleServicesForUserNonDomainWide)
    {
        // Attachments from the source object are cleared, so the only attachments sent are the
        // data refs added in the loop below.
        googleMessageObject.Attachment = null;

        var result = new ItemExportState();

        var text = new StringBuilder(googleMessageObject.Text);
        // A bot service, a bot message type or an anonymous flag each mark the text for custom
        // emoji to text conversion and external mention handling.
        var isExternalUser = googleHangoutsServiceWrapper.IsBot || internalSpaceMessage.Type == SpaceUserTypeEnum.Bot || (internalSpaceMessage.IsAnonymous != null && internalSpaceMessage.IsAnonymous.Value);

        // Only one sender note is added, with anonymous taking precedence over bot type and bot
        // type over bot service. For example, "hi" from an anonymous sender becomes "*Original
        // sender: Anonymous User*", a blank line, then "hi".
        if (internalSpaceMessage.IsAnonymous != null && internalSpaceMessage.IsAnonymous.Value)
        {
            text.Insert(0, "*Original sender: Anonymous User*" + Environment.NewLine + Environment.NewLine);
        }
        else if (internalSpaceMessage.Type == SpaceUserTypeEnum.Bot)
        {
            text.Insert(0, "*Original sender: Bot*" + Environment.NewLine + Environment.NewLine);
        }
        else if (googleHangoutsServiceWrapper.IsBot)
        {
            text.Insert(0, "*Original sender: " + internalSpaceMessage.Sender + "*" + Environment.NewLine + Environment.NewLine);
        }

        if (internalSpaceMessage.Attachments != null && internalSpaceMessage.Attachments.Any())
        {
            // Despite its name, this flag records whether the attachments heading has already been
            // written.
            bool firstAttachment = false;
            foreach (var internalSpaceMessageAttachment in internalSpaceMessage.Attachments)
            {
                var downloadMessageAttachment = new SpaceMessageImportRecord();
                downloadMessageAttachment.SetIsDirect(isTeamDrive);
                downloadMessageAttachment.SetItemInfo(googleServicesForUserNonDomainWide);
                downloadMessageAttachment.SetAttachment(internalSpaceMessageAttachment);
                downloadMessageAttachment.SetSenderId(internalSpaceMessage.Id);
                downloadMessageAttachment.SetSpaceId(internalSpaceMessage.Sender);
                downloadMessageAttachment.SetMessage(googleMessageObject);
                downloadMessageAttachment.SetThreadKey(spaceName);
                downloadMessageAttachment.SetHasMore(internalSpaceMessage.IsAnonymous);
                downloadMessageAttachment.SetChatService(googleHangoutsServiceWrapper);
                downloadMessageAttachment.SetUserType(internalSpaceMessage.Type);

                // The result is replaced on each pass, so the method returns the state of the last
                // attachment only.
                result = DownloadMessageAttachmentForUser(downloadMessageAttachment);

                if (!string.IsNullOrEmpty(result.GetLastMessage()))
                {
                    if (!firstAttachment)
                    {
                        // Two line breaks separate the heading from the body only when there is
                        // text before it. An empty message starts directly with the heading.
                        if (!string.IsNullOrEmpty(text.ToString()))
                        {
                            text.AppendLine();
                            text.AppendLine();
                        }
                        text.AppendLine("📎 *Attachments:*");
                        firstAttachment = true;
                    }
                    text.AppendLine(result.GetLastMessage());
                    // The text so far, including the sender note, is written back here; the
                    // conversion below writes the whole text again.
                    googleMessageObject.Text = text.ToString();
                }

                // The list is created on the first data ref, so a message whose attachments all
                // become links or failures keeps Attachment null.
                if (result.GetCursor()?.GetAttachmentDataRef() != null)
                {
                    googleMessageObject.Attachment ??= [];
                    googleMessageObject.Attachment.Add(new Google.Apis.HangoutsChat.v1.Data.Attachment()
                    {
                        AttachmentDataRef = result.GetCursor().GetAttachmentDataRef()
                    });
                }
            }
        }

        // Mention and custom emoji conversion runs on the whole text, sender note and attachment
        // links included, for messages with and without attachments, and writes it to the message.
        if (isExternalUser)
        {
            var textConverted = EmojiNameValidator.ConvertCustomEmojisToText(text.ToString());
            googleMessageObject.Text = GoogleSpacesHelper.ConvertUserMentions(textConverted, ExportUserEmailIds, UserEmailIds, Configuration, true);
        }
        else
        {
            googleMessageObject.Text = GoogleSpacesHelper.ConvertUserMentions(text.ToString(), ExportUserEmailIds, UserEmailIds, Configuration, false);
        }

        // Quote metadata is set only for non-bot services and only when RecordQuotedMessage has
        // stored the quoted source id. Otherwise the message is sent without a quote.
        if (!string.IsNullOrEmpty(internalSpaceMessage.QuotedMessageId) && !googleHangoutsServiceWrapper.IsBot)
        {
            if (_messagesTable.TryGetValue(internalSpaceMessage.QuotedMessageId, out var quotedMessageMetadata))
            {
                googleMessageObject.QuotedMessageMetadata = new QuotedMessageMetadata()
                {
                    Name = quotedMessageMetadata.Name,
                    LastUpdateTimeDateTimeOffset = quotedMessageMetadata.LastUpdateTimeDateTimeOffset
                };
            }
        }

        return result;
    }

    /// <summary>
    /// Stores the created message's name and last update time under the source message id, so later
    /// messages quoting it can reference it. The update time falls back to the create time when it
    /// is missing.
    /// </summary>
    protected void RecordQuotedMessage(InternalSpaceMessage internalSpaceMessage, Google.Apis.HangoutsChat.v1.Data.Message messageResult)
    {
        if (string.IsNullOrEmpty(internalSpaceMessage.Id))
        {
            return;
        }

        if (messageResult == null)
        {
            return;
        }

        var lastUpdateTimeDateTimeOffset = messageResult.LastUpdateTimeDateTimeOffset ?? messageResult.CreateTimeDateTimeOffset;

        // An id already present keeps its first stored metadata.
        if (!_messagesTable.ContainsKey(internalSpaceMessage.Id))
        {
            _messagesTable.Add(internalSpaceMessage.Id, new InternalQuotedMessageMetadata() { Name = messageResult.Name, LastUpdateTimeDateTimeOffset = lastUpdateTimeDateTimeOffset });
        }
    }
}
