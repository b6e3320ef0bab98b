/*
 * Imports data into a Google Workspace destination for one migrated user or object. Ids reported
 * by the export side are buffered per message type and flushed in batches to one background import
 * thread, and ProcessStoredIds imports whatever remains on the calling thread. PreProcess must run
 * first because it builds the user, mail and drive importers that later Process calls use, and it
 * prunes the configured shared-drive default organizers. Mail batches are capped by total size and
 * count, and drive batches by a count that shrinks when a shared drive has several default
 * organizers. For Teams channels imported into Spaces, each Space gets its own drive importer,
 * cached by display name and swapped into the shared drive-importer field before its files or chat
 * messages are sent.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Coop;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.MaaS;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using MelveVia.Migrate.Migration.Google.LinkParser;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v2.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Exception = System.Exception;
using SemaphoreLocker = MelveVia.Migrate.Migration.ExchangeWS.SemaphoreLocker;

namespace MelveVia.Migrate.Migration.Google
{
    /// <summary>
    /// Buffering state, the import thread and SyncRoot come from MonitorBase; this class decides
    /// when a buffer is flushed and which importer receives it.
    /// </summary>
    public class GMailImportMonitor : MonitorBase, IImportMonitor, IDisposable
    {
        /// <summary>
        /// Built in PreProcess and used for calendars, contacts, tasks, groups and as the source of
        /// the admin and mail services handed to the other importers.
        /// </summary>
        private GoogleUserImporter _googleUserImporter;
        private GmailMailImporter _mailImporter;
        /// <summary>
        /// The drive importer currently in use. In the Teams-to-Space path it is replaced by the
        /// cached importer of whichever Space the current channel maps to, so it always points at
        /// the last Space handled.
        /// </summary>
        private IMigrationSession _driveDocumentImporter;
        /// <summary>
        /// Created in PreProcess only for Google imports whose object type supports documents;
        /// chat-as-document uploads and TryGetDestinationDocumentBySourceId depend on it.
        /// </summary>
        private GoogleDriveFileImporter _googleGroupChatImporterForGmail;
        private bool _isDisposed;
        /// <summary>
        /// In finalize-import mode, records that the first Office 365 group has been handled, so
        /// later groups take the AddGroupMember branch in ProcessGroup.
        /// </summary>
        private bool _isSystemGroupDrySsExported;
        private IOffice365GroupSync _googleGroupChatImporter;
        /// <summary>
        /// Keyed by Space display name; holds the import log of each Space's drive importer and is
        /// filled together with the next cache, so both always share the same keys.
        /// </summary>
        private readonly Dictionary<string, GoogleDriveFileImporter> _googleGroupConversationImporterCache = new Dictionary<string, GoogleDriveFileImporter>();
        /// <summary>
        /// Holds the drive importer built for each Space, so returning to a Space reuses its
        /// importer instead of creating another shared drive importer.
        /// </summary>
        private readonly Dictionary<string, IMigrationSession> _spaceDriveDocumentImporterCache = new Dictionary<string, IMigrationSession>();

        /// <summary>
        /// Only stores the configuration; User is read by PreProcess and the Process methods, so it
        /// must be assigned through IImportMonitor.User before them.
        /// </summary>
        public GMailImportMonitor(Configuration configuration)
        {
            _configuration = configuration;
        }

        private static readonly Logger Logger = LogManager.GetLogger(nameof(GMailImportMonitor));

        public void PreProcess(IUserStatistics statistics, bool forceInitialise = true,
            bool forceInitialiseDocumentImporter = false)
        {
            // Runs before any importer is built so that the drive importer created below sees the
            // filtered list of default organizers.
            EnsureImportUsersMatchExportUsers();
            _googleUserImporter = new GoogleUserImporter(_configuration, User);
            _mailImporter = new GmailMailImporter(_configuration, User, _googleUserImporter.GetMailService(),
                _googleUserImporter.GetAdminService());

            // Profiles, Spaces and Groups get no drive importer here; for them the later document
            // methods either log and return or build Space importers on demand.
            if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport) && GoogleSupportsDocuments())
            {
                var isTeamDrive = User.ObjectType == UserType.SharedDrive;

                // The links parser is allowed on this path, so a user with ProcessLinksParser gets
                // the links-aware importer instead of the plain drive importer.
                CreateDriveImporter(isTeamDrive, true);

                _googleGroupChatImporterForGmail = new GoogleDriveFileImporter(_configuration, User, _googleUserImporter.GetAdminService(), null, isTeamDrive, null, null, null);
            }

            // The group-migrated check below is skipped when user checks are off or when the
            // export side is a group, mailbox, channel or shared contact.
            if (_configuration.CheckUsersExist == false || User.ExportObjectType == UserType.Group ||
                User.ExportObjectType == UserType.Mail || User.ExportObjectType == UserType.Channel ||
                User.ExportObjectType == UserType.SharedContact)
            {
                return;
            }

            // Only destination groups (plain or manual ADFS) reach the migrated-group check.
            if (User.ObjectType != UserType.Group && User.ObjectType != UserType.ManualAdfsGroup)
            {
                return;
            }

            // Id and ImportId both come from the import name plus import domain, while the user's
            // given and family name fields hold the group's name and description.
            var googleGroup = new InternalSystemGroup
            {
                Id = GroupHelper.GetGroupId(this.User.ImportName, _configuration.ImportDomain),
                ImportId = GroupHelper.GetGroupId(this.User.ImportName, _configuration.ImportDomain),
                Name = User.GivenName,
                Description = User.FamilyName,
                EmailPermission = GroupPermissionLevel.OnlyDomainUsers
            };

            _googleUserImporter.GetOrCreateUserDataCache(statistics).CheckGroupMigrated(googleGroup);
        }

        /// <summary>
        /// Chooses the importer stored in _driveDocumentImporter. teamDriveUser overrides User for
        /// Space drives, and a target that wants the links parser but is not allowed one fails
        /// rather than silently dropping link rewriting.
        /// </summary>
        private void CreateDriveImporter(bool isTeamDrive, bool allowLinksParser, UserConfiguration teamDriveUser = null)
        {
            var teamDriveTargetUser = teamDriveUser ?? User;

            if (teamDriveTargetUser.ProcessLinksParser)
            {
                if (allowLinksParser)
                {
                    var linkMappingProvider = CreateLinkMappingProvider();

                    // GetSharingLinkResolver is passed as a method, so the importer reads the
                    // SharingLinkResolver property each time it calls it and sees a resolver
                    // assigned after construction.
                    _driveDocumentImporter = new GoogleDriveLinksImporter(_configuration, teamDriveTargetUser, false,
                        _googleUserImporter.GetAdminService(), isTeamDrive, linkMappingProvider,
                        GetSharingLinkResolver);
                    return;
                }

                throw new GoogleImporterException("Links Parser is not supported for this migration type");
            }

            _driveDocumentImporter = new GoogleDriveImporter(_configuration, teamDriveTargetUser, _googleUserImporter.GetAdminService(), new GoogleDriveAclReader(_configuration, false), isTeamDrive);
        }

        private ILinkMappingProvider CreateLinkMappingProvider()
        {
            return LinkParserPlatformResolver.BuildProvider(_configuration);
        }

        private bool GoogleSupportsDocuments()
        {
            // True for every object type except Profile, Space and Group.
            return User.ObjectType != UserType.Profile && User.ObjectType != UserType.Space && User.ObjectType != UserType.Group;
        }

        /// <summary>
        /// Checked before migrating a Space: the admin account must be able to create shared
        /// drives, because each Space's files go to a shared drive.
        /// </summary>
        public void PreProcess(UserConfiguration userConfiguration)
        {
            if (!PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport)) return;
            if (userConfiguration.ObjectType != UserType.Space) return;

            var googleServiceFactory = new GoogleServiceFactory(_configuration);
            var aboutRequest = googleServiceFactory.Drive(_configuration.GMailAdminName, false, AdminPermissionType.Default).About.Get();
            // Requesting only the canCreateDrives field keeps the About response down to the one
            // value checked.
            aboutRequest.Fields = "canCreateDrives";
            var result = aboutRequest.ExecuteWithRetry(_configuration, callerMemberName: "PreProcess");
            // A null answer becomes false through the null-coalescing operator, so the exception
            // is thrown only when the API explicitly reports false.
            if (!result.CanCreateDrives ?? false)
            {
                throw new GoogleSharedDriveException(_configuration.GMailAdminName +
                                            " can not create shared drives or shared drives is not enabled/licensed.");
            }
        }

        /// <summary>
        /// Called once per exported item. Under SyncRoot it may flush the buffer to the import
        /// thread before adding the id, so the id that triggers a flush opens the next batch. Types
        /// other than mail and drive are only buffered here and wait for ProcessStoredIds.
        /// </summary>
        public void CheckImport(string id, long messageSize, IUserStatistics statistics, MessageType messageType,
            Dictionary<string, object> keyValues = null)
        {
            lock (SyncRoot)
            {
                // Surfaces any error recorded since the last call before more work is queued.
                CheckException();
                var exportedIds = GetExportedIds(messageType);
                switch (messageType)
                {
                    case MessageType.Mail:

                        Logger.Debug("Checking mail import, current batch: {MailBatchSize}, messageSize: {MessageSize}",
                            _mailBatchSize, messageSize);
                        // The test uses the size this message would add, so a batch never grows
                        // past MAXBATCHSIZE unless one message alone exceeds it; the count test
                        // also flushes at MAXBATCHCOUNT ids.
                        if (_mailBatchSize + messageSize > MAXBATCHSIZE || exportedIds.Count >= MAXBATCHCOUNT)
                        {
                            Logger.Debug("Sending: {ExportedMailIdsCount} items of size: {MailBatchSize}",
                                exportedIds.Count, _mailBatchSize);
                            // A copy is sent because the buffer is cleared right after, while the
                            // background thread is still reading the ids.
                            SendDataViaThread(statistics, new List<string>(exportedIds), MessageType.Mail,
                                _mailBatchSize);

                            exportedIds.Clear();
                            _mailBatchSize = 0;
                        }

                        // Added after the flush check, so after a flush the new batch's size
                        // starts at this message's size.
                        _mailBatchSize += messageSize;

                        break;
                    case MessageType.SharedDrive:
                    case MessageType.Drive:
                        // Default of 200 documents per batch; for example three default organizers
                        // on a shared drive give 15 * (3 - 1) = 30, while one organizer keeps 200.
                        var batchSendCount = 200;
                        if (User.ObjectType == UserType.SharedDrive && _configuration.TeamDriveDefaultOrganizers != null &&
                            _configuration.TeamDriveDefaultOrganizers.Count > 1)
                        {
                            batchSendCount = 15 * (_configuration.TeamDriveDefaultOrganizers.Count - 1);
                        }

                        Logger.Debug(
                            "Checking document import, current batch: {0}, stored size: {1}, send count: {2}",
                            exportedIds.Count, messageSize, batchSendCount);
                        // Batches hold exactly batchSendCount ids, because the check runs before
                        // the current id is added.
                        if (exportedIds.Count >= batchSendCount)
                        {
                            Logger.Debug("Sending: {ExportedDocumentIdsCount} documents", exportedIds.Count);

                            // Drive batches pass zero as the stored size, since size limits apply
                            // to mail only.
                            SendDataViaThread(statistics, new List<string>(exportedIds), messageType, 0);

                            exportedIds.Clear();
                        }

                        break;
                }

                exportedIds.Add(id);
            }
        }

        /// <summary>
        /// Final flush for one message type: waits for the background thread, then imports the rest
        /// of the buffer on the calling thread, so nothing from this type is pending when it
        /// returns.
        /// </summary>
        public void ProcessStoredIds(IUserStatistics statistics, MessageType messageType,
            Dictionary<string, object> keyValues = null)
        {
            lock (SyncRoot)
            {
                CheckException();
                // Joining first keeps the last background batch from running at the same time as
                // this synchronous batch over the same importer.
                JoinImportThread(statistics);
                var exportedIds = GetExportedIds(messageType);

                switch (messageType)
                {
                    case MessageType.Mail:
                        Logger.Debug("Processing stored batch of messages");
                        // A copy is passed so the buffer can be cleared afterwards without
                        // affecting the importer.
                        _mailImporter.ProcessMessages(statistics, new List<string>(exportedIds), SetThreadException);
                        CheckException();
                        exportedIds.Clear();
                        _mailBatchSize = 0;
                        break;
                    case MessageType.SharedDrive:
                    case MessageType.Drive:
                        // ProcessDocuments clears the buffer itself, which is why this case has no
                        // Clear.
                        ProcessDocuments(exportedIds, statistics, false, keyValues);
                        break;
                    case MessageType.GoogleSiteListItemVersion:
                        // The isFolder argument carries the site-list-item-version flag for this
                        // type, matching how SendDataViaThread passes it.
                        ProcessDocuments(exportedIds, statistics, true, keyValues);
                        break;
                    case MessageType.ChatMessage:

                        Logger.Debug("Processing stored batch of chat messages :{ExportedChatMessageIdsCount}",
                            exportedIds.Count);
                        var chatMessages = new List<string>(exportedIds);
                        // Chat ids from non-channel exports are not imported; they are only
                        // cleared below.
                        if (User.ExportObjectType == UserType.Channel)
                        {
                            if (User.ProcessChannels && User.ObjectType == UserType.Space)
                            {
                                // A channel mapped to a Space is provisioned as a Space
                                // conversation, with that Space's drive importer supplied for
                                // attachments.
                                ChatMessageSender(keyValues, chatMessages,
                                    CreateDriveConversationImporter(statistics, keyValues));
                            }
                            else if (User.ProcessChannels)
                            {
                                // Channels whose destination is not a Space are turned into a
                                // single conversation document in the user's drive.
                                ProcessChatMessagesAsDocument(statistics, keyValues, chatMessages,
                                    SetThreadException);
                            }
                        }

                        CheckException();
                        exportedIds.Clear();
                        break;
                    case MessageType.GoogleSpace:
                        // ProcessGoogleSpaces reads and clears the Google Space buffer itself.
                        ProcessGoogleSpaces(statistics);
                        break;
                }
            }
        }

        /// <summary>
        /// Starts one background import for a batch. The previous thread is joined first, so at
        /// most one import thread from this monitor runs at a time.
        /// </summary>
        private void SendDataViaThread(IUserStatistics statistics, List<string> exportedIds,
            MessageType messageType, long storedMailSize)
        {
            JoinImportThread(statistics);
            CheckException();
            ThreadStart threadStart = null;

            //id is for mail
            if (messageType == MessageType.Mail)
            {
                // Mail runs under a named semaphore limited to MAXLARGEIMPORTTHREADCOUNT, together
                // with a predicate that is true when the batch's stored size exceeds
                // MAXSINGLEMAILSIZE.
                threadStart = () => SemaphoreLocker.LockAndExecute(MAILSEMAPHORENAME, MAXLARGEIMPORTTHREADCOUNT, () => _mailImporter.ProcessMessages(statistics, exportedIds, SetThreadException), () => storedMailSize > MAXSINGLEMAILSIZE, "", -1);
            }
            else
            {
                // With no drive importer no thread is started, while the caller still clears its
                // buffer.
                if (_driveDocumentImporter != null)
                {
                    threadStart = () =>
                    {
                        // Statistics are applied on the worker just before the files are
                        // processed, so the importer records into the statistics for the current
                        // call.
                        _driveDocumentImporter.ApplyStatistics(statistics, false, null);
                        _driveDocumentImporter.ProcessFiles(new List<string>(exportedIds),
                            SetThreadException, SourceStreamGetter, messageType == MessageType.GoogleSiteListItemVersion, GetRefreshedFileHash);
                    };
                }
            }

            if (threadStart != null)
            {
                // The thread is kept in _importThread so the next flush or ProcessStoredIds can
                // join it.
                _importThread = new System.Threading.Thread(threadStart)
                {
                    Name = "Google Import Thread"
                };
                _importThread.Start();
            }
        }

        public void ProcessCalendar(IUserStatistics statistics)
        {
            _googleUserImporter.ImportCalendar(statistics);
        }

        public void ProcessContacts(IUserStatistics statistics, bool systemAddressBook)
        {
            _googleUserImporter.ImportContacts(statistics, systemAddressBook);
        }

        public void ProcessTasks(IUserStatistics statistics)
        {
            _googleUserImporter.ImportTasks(statistics);
        }

        public void ProcessUserItems(IUserStatistics statistics)
        {
            // The change-password-at-first-login setting is applied before user items are
            // imported.
            _googleUserImporter.ApplyChangePasswordFirstLogin();
            _googleUserImporter.ImportUserItems(statistics);
        }

        /// <summary>
        /// Office 365 groups going to a Space go to a new Teams-to-Spaces importer, which stays in
        /// _googleGroupChatImporter for ChatMessageSender; every other group is migrated through
        /// the user data cache.
        /// </summary>
        public void ProcessGroup(InternalSystemGroup group, IUserStatistics statistics)
        {
            ThrowIf.Argument.IsNull(group, nameof(group));
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));

            if (group is InternalO365Group o365Group && User.ObjectType == UserType.Space)
            {
                _googleGroupChatImporter = new TeamsToSpacesImporter(_configuration, User, statistics);

                // In finalize mode only the first group takes the RemoveGroupMember branch and
                // sets the flag; every later group takes AddGroupMember. Outside finalize mode
                // every group takes RemoveGroupMember.
                if (_configuration.GoogleSpacesFinalizeImportModeMigration)
                {
                    if (_isSystemGroupDrySsExported)
                    {
                        _googleGroupChatImporter.AddGroupMember(o365Group);
                    }
                    else
                    {
                        _googleGroupChatImporter.RemoveGroupMember(o365Group);
                        _isSystemGroupDrySsExported = true;
                    }
                }
                else
                {
                    _googleGroupChatImporter.RemoveGroupMember(o365Group);
                }
                return;
            }
            _googleUserImporter.GetOrCreateUserDataCache(statistics).MigrateGroup(group);
        }

        public void ProcessSites(IUserStatistics statistics)
        {
            Logger.Warn("Sites are not supported for Google Workspace");
        }

        public void ProcessNotes(IUserStatistics statistics)
        {
        }

        /// <summary>
        /// Wraps the single id in a new list, because ProcessDocuments clears the list it receives.
        /// </summary>
        public void ProcessDocument(string id, IUserStatistics statistics, bool isFolder)
        {
            ProcessDocuments(new List<string> { id }, statistics, isFolder);
        }

        /// <summary>
        /// Imports documents on the calling thread. For a Teams-to-Space user the Space's importer
        /// is first swapped into _driveDocumentImporter; otherwise the existing importer is used,
        /// and if there is none the method returns without clearing the list.
        /// </summary>
        private void ProcessDocuments(List<string> ids, IUserStatistics statistics, bool isFolder,
            Dictionary<string, object> keyValues = null)
        {
            Logger.Debug("Processing {Count} Documents", ids.Count);
            if (User.IsMicrosoftTeamToSpace())
            {
                // A null result means the channel's team has no drive, so its files are skipped;
                // the list is still cleared below.
                if (CreateDriveConversationImporter(statistics, keyValues) != null)
                {
                    // ApplyStatistics is not called here because CreateDriveConversationImporter
                    // already applied it when it built this Space's importer.
                    _driveDocumentImporter.ProcessFiles(new List<string>(ids), SetThreadException, SourceStreamGetter,
                        isFolder, GetRefreshedFileHash);
                }
            }
            else
            {
                if (_driveDocumentImporter == null)
                {
                    Logger.Trace("Drive Importer has not been instialised");
                    return;
                }

                _driveDocumentImporter.ApplyStatistics(statistics, false, null);
                _driveDocumentImporter.ProcessFiles(new List<string>(ids), SetThreadException, SourceStreamGetter,
                                                            isFolder, GetRefreshedFileHash);
            }
            CheckException();
            ids.Clear();
        }
        /// <summary>
        /// Returns the import log of the drive importer for the channel's Space, creating and
        /// caching both on first use, and leaves that importer in _driveDocumentImporter. Null
        /// keyValues throw, and null is returned only when the channel values say the team cannot
        /// create a drive.
        /// </summary>
        private GoogleDriveFileImporter CreateDriveConversationImporter(IUserStatistics statistics, Dictionary<string, object> keyValues)
        {
            if (keyValues == null)
            {
                throw new GoogleImporterException("Key values null");
            }

            var microsoftChannelValues = MicrosoftTeamGoogleSpaceHelper.GetMicrosoftChannelValues(keyValues, User.ImportName);
            // When CanCreateDrive is unknown, the Space is treated as having a drive.
            if (microsoftChannelValues.CanCreateDrive.HasValue)
            {
                if (!microsoftChannelValues.CanCreateDrive.Value)
                {
                    return null;//team does not have a drive
                }
            }

            if (_googleGroupConversationImporterCache.TryGetValue(microsoftChannelValues.SpaceDisplayName, out var cachedImporter))
            {
                // A hit in the first cache switches the active drive importer to the Space's own
                // importer, so later ProcessFiles calls reach the right shared drive.
                if (_spaceDriveDocumentImporterCache.TryGetValue(microsoftChannelValues.SpaceDisplayName, out var cachedDriveImporter))
                {
                    _driveDocumentImporter = cachedDriveImporter;
                }
                return cachedImporter;
            }

            Logger.Trace("Drive Importer instialised for Space {Space}", microsoftChannelValues.SpaceDisplayName);
            var teamDriveUser = MicrosoftTeamGoogleSpaceHelper.BuildUserConfiguration(
                microsoftChannelValues.SpaceDisplayName, microsoftChannelValues.SiteUrl);

            // These settings are written to the shared configuration, so they stay in effect for
            // everything else that reads this configuration afterwards.
            _configuration.MigrateTeamDriveMembers = true;//need to ensure user exists
            _configuration.CreateUsers = true;
            // The links parser is not allowed here, so a Space user configured for it makes
            // CreateDriveImporter throw.
            CreateDriveImporter(true, false, teamDriveUser);
            _driveDocumentImporter.ApplyStatistics(statistics, true, true);

            // Both caches are filled only after the lookup above missed, so Dictionary.Add cannot
            // meet a duplicate key here.
            _googleGroupConversationImporterCache.Add(microsoftChannelValues.SpaceDisplayName, _driveDocumentImporter.GetImportLog());
            _spaceDriveDocumentImporterCache.Add(microsoftChannelValues.SpaceDisplayName, _driveDocumentImporter);
            return _driveDocumentImporter.GetImportLog();
        }

        public void PostProcess(IUserStatistics statistics)
        {
            // Completion runs only for shared drives set to remove default organizers, and it uses
            // whatever drive importer was built in PreProcess.
            if (User.ObjectType == UserType.SharedDrive)
            {
                if (_configuration.RemoveTeamDriveDefaultOrganizers)
                {
                    _driveDocumentImporter.Complete();
                }
            }
        }

        /// <summary>
        /// Merges one channel's chat messages into a conversation document and uploads it through
        /// _googleGroupChatImporterForGmail. All exceptions, argument checks included, are caught
        /// and logged, so callers never see a failure.
        /// </summary>
        public void ProcessChatMessagesAsDocument(IUserStatistics statistics, Dictionary<string, object> channelDetail,
            List<string> chatIds, Action<Exception> threadExceptionCallback)
        {
            try
            {
                ThrowIf.Argument.IsNull(statistics, "Statistics");
                // Each channel value is read from its key and left empty when missing; any empty
                // value then throws and is logged by the catch below.
                ThrowIf.Argument.IsEmpty(channelDetail, "Channel Detail");
                ThrowIf.Argument.IsNull(chatIds, "Chat Ids");

                Logger.Debug("Process Chat Messages : {ChatIdsCount}", chatIds.Count);

                if (chatIds.Count == 0)
                {
                    return;
                }

                var channelId = "";
                var channelName = "";
                string documentLibraryId;
                string documentLibraryName;
                channelDetail.TryGetValue("ChannelIdKey", out var channelIdKeyValue);
                if (channelIdKeyValue != null)
                {
                    channelId = channelIdKeyValue.ToString();
                }

                channelDetail.TryGetValue("ChannelNameKey", out var channelNameKeyValue);
                if (channelNameKeyValue != null)
                {
                    channelName = channelNameKeyValue.ToString();
                }

                documentLibraryId = "";
                channelDetail.TryGetValue("DocumentLibraryIdKey", out var documentLibraryIdKeyValue);
                if (documentLibraryIdKeyValue != null)
                {
                    documentLibraryId = documentLibraryIdKeyValue.ToString();
                }

                documentLibraryName = "";
                channelDetail.TryGetValue("DocumentLibraryNameKey", out var documentLibraryNameKeyValue);
                if (documentLibraryNameKeyValue != null)
                {
                    documentLibraryName = documentLibraryNameKeyValue.ToString();
                }

                ThrowIf.Argument.IsEmpty(channelId, "Channel Id");
                ThrowIf.Argument.IsEmpty(channelName, "Channel Name");
                ThrowIf.Argument.IsEmpty(documentLibraryId, "Document Library Id");
                ThrowIf.Argument.IsEmpty(documentLibraryName, "Document Library Name");

                // Memory is checked before the merged conversation is built in memory.
                MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, Logger, channelId);


                // The export result record is created with the Drive type, because the
                // conversation is saved as a drive document.
                var itemResult = ItemExporterBase.GetItemResultExport(_configuration,
                    channelId, User.ImportName,
                    MessageType.Drive);

                var conversationDocument = Office365ConversationBuilder.CreateConversationDocument(_configuration,
                    User.ImportName, channelId,
                    channelName,
                    documentLibraryId,
                    documentLibraryName,
                    null);

                var mergedConversationHtml = Office365ConversationBuilder.CreateFile(
                    _configuration, statistics, channelId, channelName, chatIds, User.ImportName);
                // If no merged content is produced, neither the document nor the export record is
                // saved and nothing is uploaded.
                if (mergedConversationHtml != null)
                {
                    // The file size is the byte length of the merged content, set before the
                    // document is saved.
                    conversationDocument.FileSize = mergedConversationHtml.Length;
                    conversationDocument.FileBytes = mergedConversationHtml;
                    conversationDocument.Save(true);
                    itemResult.Save(false);

                    // Imported with an empty permission list, so no ACLs are copied from the
                    // source for this file.
                    _googleGroupChatImporterForGmail.ImportDocumentsByLocation(statistics, conversationDocument.Id,
                        new List<AclItem>(), true, true);
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error in Process Chat Messages. The error was : {ExMessage}", ex.Message);
            }
        }

        /// <summary>
        /// The buffered Space ids go either to Space-to-Space import or to direct-message group
        /// chats; the two tests need different object types, so at most one applies, and with
        /// neither the ids are only cleared.
        /// </summary>
        public void ProcessGoogleSpaces(IUserStatistics statistics)
        {
            var exportedSpaceIds = GetExportedIds(MessageType.GoogleSpace);
            Logger.Debug("Processing stored batch of google spaces :{ExportedGoogleSpaceIdsCount}",
                exportedSpaceIds.Count);

            if(IsSpaceToSpace())
            {
                Logger.Debug("Processing Google Spaces to Google Spaces");
                new GoogleSpaceImporter(_configuration, User, statistics).ImportSpace(exportedSpaceIds);
            }

            if(IsSpaceToGroupChat())
            {
                Logger.Debug("Processing Google Spaces to Group Chat");
                // The group-chat path builds its own file importer for attachments, not a
                // shared-drive one.
                var chatImporter = new GoogleDriveFileImporter(_configuration, User, _googleUserImporter.GetAdminService(), null, false, null, null, null);

                new GoogleDirectMessagesChatImporter(_configuration, User, statistics, chatImporter).ImportMessages(exportedSpaceIds);
            }
            CheckException();
            exportedSpaceIds.Clear();
        }

        public void PostExportComplete(IUserStatistics statistics)
        {
        }

        /// <summary>
        /// Sends a channel's chat ids to the Spaces importer built in ProcessGroup, so ProcessGroup
        /// must have run for this object first or the call throws.
        /// </summary>
        private void ChatMessageSender(Dictionary<string, object> channelDetail, List<string> chatIds
            , GoogleDriveFileImporter driveConversationImporter)
        {
            var microsoftChannelValues =
                MicrosoftTeamGoogleSpaceHelper.GetMicrosoftChannelValues(channelDetail, User.ImportName);

            if (microsoftChannelValues != null)
            {
                if (_googleGroupChatImporter == null)
                {
                    throw new GoogleImporterException("Space Importer has not been initialised");
                }
                _googleGroupChatImporter.ProvisionGroup(
                    microsoftChannelValues.ChannelId, chatIds,
                    microsoftChannelValues.SpaceDisplayName,
                    driveConversationImporter);
            }
            else
            {
                Logger.Trace("Missing channel information, unable to process channel messages");
            }
        }

        /// <summary>
        /// Removes default shared-drive organizers that are group addresses or that the user check
        /// does not report as existing; errors are logged and swallowed, so filtering may stop
        /// partway.
        /// </summary>
        private void EnsureImportUsersMatchExportUsers()
        {
            try
            {
                if (_configuration.TeamDriveDefaultOrganizers == null ||
                    _configuration.TeamDriveDefaultOrganizers.Any() == false)
                {
                    return;
                }

                var googleAdminService = GoogleAdminServiceFactory.GetAdminService(_configuration,
                    _configuration.ImportDomain, _configuration.GMailAdminName, false);
                // The group addresses loaded for the import name are the list each organizer is
                // compared against.
                googleAdminService.LoadCachedGroups(User.ImportName, System.Threading.CancellationToken.None, out var groupEmailAddresses, out _);

                if (groupEmailAddresses == null || groupEmailAddresses.Any() == false)
                {
                    Logger.Warn("Unable to get destination mail groups in order to filter default organizers");
                    return;
                }

                // Iterates a copy because entries are removed from the configuration list inside
                // the loop, which would otherwise break the enumeration.
                foreach (var email in _configuration.TeamDriveDefaultOrganizers.ToList()) //copy so maintain validation
                {
                    // Group addresses are matched ignoring case, so a group address written with
                    // different capitals is still removed.
                    if (groupEmailAddresses.Any(f => string.Equals(f, email, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        if (_configuration.TeamDriveDefaultOrganizers.Remove(email))
                        {
                            Logger.Warn("Email '{DefaultOrganizer}' specified as default shared drive organizer is actually a group email. It won't be applied as default shared drive organizer.", email);
                        }
                    }
                    else if (googleAdminService.UserExists(email) != UserCheckState.Exists)
                    {

                        if (_configuration.TeamDriveDefaultOrganizers.Remove(email))
                        {
                            Logger.Warn("Unable to check if email '{DefaultOrganizer}' specified as default shared drive organizer exists in destination. It won't be applied as default shared drive organizer.", email);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to filter out shared drive default organizers.");
            }
        }

        public bool HadDestinationItem(MessageType type, string id, DateTime? date, string sourceId = null)
        {
            // Always reports no destination item, so callers never skip an item on the strength of
            // this check.
            return false;
        }

        /// <summary>
        /// Executes a folder operation for a Gmail label.
        /// </summary>
        /// <param name="operation">The folder operation containing Gmail label details.</param>
        /// <param name="userStatistics">User statistics tracker.</param>
        /// <returns>A <see cref="FolderOperationResult"/> indicating success or failure.</returns>
        public override FolderOperationResult ExecuteFolderOperation(FolderOperation operation, IUserStatistics userStatistics)
        {
            // Check if COOP mode is enabled
            if (!_configuration.IsCoop)
            {
                // Folder operations are only available in Coop mode.
                throw new NotSupportedException("Folder operations are not supported in non-Coop mode.");
            }
            
            ThrowIf.Argument.IsNull(operation, nameof(operation));
            
            // The Gmail mail importer performs the label operation; the rest of the method only
            // records its result.
            var result = _mailImporter.ExecuteFolderOperation(operation);

            
            if (userStatistics != null && operation != null)
            {
                // The item name is the last path segment, for example "Work/Clients/Alpha" gives
                // "Alpha".
                string itemName = "Unknown";
                if (!string.IsNullOrWhiteSpace(operation.FolderPath))
                {
                    var labelParts = operation.FolderPath.Split('/');
                    itemName = labelParts.LastOrDefault() ?? "Unknown";
                }

                var detail = "Label: " + operation.FolderPath;

                var actionCode = result.ToImportResultCode();

                // A failed operation is recorded with an exception built from its error message,
                // and a successful one with none.
                var exception = result.Success
                    ? null
                    : new Exception(result.ErrorMessage ?? "Unknown error");

                // Every label operation is saved with the action "Create", whatever the operation
                // actually was.
                MelveVia.Migrate.Migration.Core.ItemResult.SaveFolderImportResult(
                    _configuration,
                    userStatistics,
                    operation.SourceFolderId,
                    User?.ImportName ?? "Unknown",
                    itemName,
                    "Create",
                    detail,
                    exception,
                    actionCode
                );
            }
            
            return result;
        }

        /// <summary>
        /// The destination Google account's address: the import name with the import domain.
        /// </summary>
        public string GetUserStableId(UserConfiguration user)
        {
            return AsUserEmailHelper.ImportExportAsEmailAddress(user.ImportName, _configuration.ImportDomain);
        }

        /// <summary>
        /// Returns the shared static API counters from GoogleExtensions, not counts for this
        /// monitor alone.
        /// </summary>
        public IDictionary<string, long> GetApiStats() => GoogleExtensions.ApiStats;

        public List<DestinationDocumentBySourceId> TryGetDestinationDocumentBySourceId(string sourceId)
        {
            // Returns null when no Gmail file importer was created in PreProcess.
            return _googleGroupChatImporterForGmail?.GetDestinationDocumentsBySourceId(sourceId);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the mail importer, the drive importer currently held and the Gmail chat-file
        /// importer; the flag makes repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed) return;

            if (disposing)
            {
                _mailImporter?.Dispose();
                _driveDocumentImporter?.Dispose();
                _googleGroupChatImporterForGmail?.Dispose();
            }

            _isDisposed = true;
        }

        private bool IsSpaceToSpace()
        {
            return User.ObjectType == UserType.Space && User.ExportObjectType == UserType.Space && User.ProcessChannels;
        }

        private bool IsSpaceToGroupChat()
        {
            return User.ExportObjectType == UserType.User && User.ObjectType == UserType.User && User.ProcessChannels;
        }

        /// <summary>
        /// The explicit interface properties below forward to the base members, so the caller can
        /// set User and the stream and hash callbacks before PreProcess.
        /// </summary>
        UserConfiguration IImportMonitor.User
        {
            get => User;
            set => User = value;
        }

        DisposableStreamGetter IImportMonitor.SourceStreamGetter
        {
            get => SourceStreamGetter;
            set => SourceStreamGetter = value;
        }
        Func<InternalSpaceMessageAttachment, string, Stream> IImportMonitor.MessageAttachmentSourceStreamGetter
        {
            get => MessageAttachmentSourceStreamGetter;
            set => MessageAttachmentSourceStreamGetter = value;
        }
        Func<InternalCustomEmoji, string, Stream> IImportMonitor.CustomEmojiSourceStreamGetter
        {
            get => CustomEmojiSourceStreamGetter;
            set => CustomEmojiSourceStreamGetter = value;
        }
        GetRefreshedSourceFileHash IImportMonitor.GetRefreshedFileHash
        {
            get => GetRefreshedFileHash;
            set => GetRefreshedFileHash = value;
        }

        ISharingLinkResolver IImportMonitor.SharingLinkResolver
        {
            get => SharingLinkResolver;
            set => SharingLinkResolver = value;
        }

        /// <summary>
        /// Used as a delegate by the links importer so that it reads the current resolver each time
        /// it needs one.
        /// </summary>
        private ISharingLinkResolver GetSharingLinkResolver()
        {
            return SharingLinkResolver;
        }
    }
}
