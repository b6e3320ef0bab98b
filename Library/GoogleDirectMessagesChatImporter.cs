/*
 * Imports exported Google Chat direct-message and group-chat spaces into the destination domain,
 * acting as the destination user. ImportMessages loads each exported space and sends it by type to
 * importDirectMessageSpace or importGroupChatSpace. Under a lock on the source id, these reuse or
 * create a destination space, save the source-to-destination mapping, replay cached messages
 * through ProcessPair, then call FinaliseSpace. SpaceMapping, ServicesByEmail, UserEmailIds and
 * DocumentRecordsByKey come from the base class and are filled by the import methods before
 * ProcessPair and FinaliseSpace read them, so that call order matters. UploadAttachment chooses
 * who uploads by matching the sender against the destination user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.HangoutsApi;
using MelveVia.Migrate.Migration.Google.Import.Spaces.Interfaces;
using MelveVia.Migrate.Migration.Google.Import.Spaces;
using Google.Apis.HangoutsChat.v1.Data;
using NLog;


internal sealed partial class GoogleDirectMessagesChatImporter : SpaceImporterBase, IGoogleSpacesGroupDirectMessagesChatImporter
{
    private readonly GoogleDriveFileImporter googleDriveFileImporter;
    /// <summary>
    /// Created once in the constructor for the destination user's email. The space import and
    /// finalize paths, and UploadAttachment when the sender matches the destination user, all go
    /// through this wrapper.
    /// </summary>
    private readonly IGoogleHangoutsServiceWrapper googleHangoutsServiceWrapper;
    /// <summary>
    /// Exported user's address in the export domain. Space imports match it case-insensitively to
    /// remove that user from a space's member list.
    /// </summary>
    private readonly string _sourceHangoutUserEmail;
    /// <summary>
    /// Importing user's address in the import domain. It is the identity for space creation,
    /// attachment matching and the owner of uploaded files when read access is granted.
    /// </summary>
    private readonly string _destinationHangoutUserEmail;
    private static readonly Logger logger = LogManager.GetLogger("GoogleSpacesGroupDirectMessagesChatImporter");

    /// <summary>
    /// gDrive file importer
    /// </summary>
    /// <param name="configuration">migration configuration</param>
    /// <param name="user">source/destination combination</param>
    /// <param name="userStatistics">user statistics</param>
    /// <param name="googleDriveFileImporter">gdrive file importer</param>
    public GoogleDirectMessagesChatImporter(Configuration configuration, UserConfiguration user, IUserStatistics userStatistics, GoogleDriveFileImporter googleDriveFileImporter)
        : base(configuration, user, userStatistics)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(user, nameof(user));
        ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
        ThrowIf.Argument.IsNull(googleDriveFileImporter, nameof(googleDriveFileImporter));

        this.googleDriveFileImporter = googleDriveFileImporter;

        // Looks up the configuration entry whose ImportName equals this importer's ImportName,
        // ignoring case. Its ExportName is what identifies the source user.
        var importUser = Configuration.UserConfigurations.FirstOrDefault(config =>
            string.Equals(config.ImportName, ImportName, StringComparison.InvariantCultureIgnoreCase));

        // With no matching entry the constructor throws, so no importer exists without a
        // resolvable source user.
        if (importUser == null)
            throw new NullReferenceException("importUser is null");

        // Combines the export name with the export domain. The destination address on the next
        // line is built the same way from the import name and the import domain.
        this._sourceHangoutUserEmail = AsUserEmailHelper.ImportExportAsEmailAddress(importUser.ExportName, this.Configuration.ExportDomain);
        this._destinationHangoutUserEmail = AsUserEmailHelper.ImportExportAsEmailAddress(this.ImportName, this.Configuration.ImportDomain);



        // use the service account user email address for spaces, do not activate domain wide delegation
        this.googleHangoutsServiceWrapper = new GoogleHangoutsServiceWrapper(Configuration, this._destinationHangoutUserEmail, false, false, true);

    }

    /// <summary>
    /// Import group direct messages and group chat spaces
    /// </summary>
    /// <param name="exportedIds">list of exported Ids to import</param>
    public void ImportMessages(List<string> exportedIds)
    {
        // A null list throws before any status update. An empty list only sets the status text.
        ThrowIf.Argument.IsNull(exportedIds, nameof(exportedIds));
        UserStatistics.UpdateStatus("Importing Direct Message Spaces...");
        try
        {
            foreach (var id in exportedIds)
            {
                // Each space has its own try, so a failing space records a Failed result under its
                // exported id and the loop moves on to the next id.
                try
                {
                    var space = ObjectLoader.Load<InternalSpace>(id, Configuration, ImportName);

                    // A space that cannot be loaded is only logged. No import result is saved for
                    // it.
                    if (space is null)
                    {
                        logger.Error("Unable to load InternalSpace with Id {id}", id);
                        continue;
                    }

                    switch (space.SpaceType)
                    {
                        case SpaceType.DM:
                            this.importDirectMessageSpace(space, id);
                            break;
                        case SpaceType.GROUP_CHAT:
                            this.importGroupChatSpace(space, id);
                            break;
                        // These two types are logged and skipped without any import result.
                        case SpaceType.EmailAddress:
                        case SpaceType.SpaceName:
                            logger.Warn("Skipping space with Id {id} because it is not a direct message or group chat space", id);
                            break;
                        default:
                            // An unknown type throws here, but the inner catch below turns it into
                            // a Failed result for this id.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex,
                        "Unexpected error while trying to import Google Space: {spaceId}", id);
                    ItemResult.SaveOtherImportResult(Configuration, UserStatistics, id, ImportName, "Failed", ex, ItemResult.RESULT_FAILURE);
                }
            }
        }
        catch (Exception ex)
        {
            // Reached only by errors outside the per-id catch. Per-space failures never get here.
            logger.Error(ex, "Unexpected error while processing Direct Message Spaces");
        }
    }

    /// <summary>
    /// spaceName is the destination space name and sourceId is the source space id. The import
    /// methods pass SpaceMapping.DestinationId and InternalSpace.SourceId.
    /// </summary>
    public override void ProcessPair(string spaceName, string sourceId)
    {
        ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
        ThrowIf.Argument.IsNull(sourceId, nameof(sourceId));

        try
        {
            if (this.googleHangoutsServiceWrapper == null)
            {
                logger.Error("Unable to resolve service for space with Id {spaceName}", spaceName);
                return;
            }

            // Passes ExistingMessages with a page size of 1000 and createTime descending order. It
            // runs once, before the loop that checks each message with TryHandleExistingMessage.
            this.googleHangoutsServiceWrapper.GetSpaceMessages(spaceName, ExistingMessages, null, 1000, "createTime DESC");

            // Reads the cached message ids for this source space, requesting the CreatedDateTime
            // field. The loop then imports them in the order this call returns.
            var messageIds = GoogleSpacesHelper.GetInternalSpaceMessageCache(Configuration,
                new List<string> { nameof(InternalSpaceMessage.CreatedDateTime) },
                ImportName, false, sourceId);

            foreach (var messageId in messageIds)
            {
                // guard against empty messageId
                if (string.IsNullOrEmpty(messageId))
                {
                    logger.Warn("Skipping empty messageId for space {spaceName}", spaceName);
                    continue;
                }

                var internalSpaceMessage = GoogleSpacesHelper.LoadInternalSpaceMessage(Configuration,
                    ImportName,
                    messageId, null);

                // A cached id whose message will not load is recorded as a failed chat message,
                // and the remaining messages still run.
                if (internalSpaceMessage == null)
                {
                    ItemResult.SaveChatMessageImportResult(Configuration, UserStatistics, GoogleSpacesHelper.BuildRecordId(messageId, ImportName), ImportName, "Failed to load message from cache", null, ItemResult.RESULT_FAILURE);
                    continue;
                }

                // The identifier is derived from the source message id, so the same source message
                // gives the same identifier on every run.
                var messageIdentifier = MessageBuilder.BuildSpaceMessageIdentifier(internalSpaceMessage.Id);

                // Only messages not found as existing are imported. Found ones get just reactions
                // and quoted-message data, so a rerun does not post duplicates.
                if (!this.TryHandleExistingMessage(internalSpaceMessage, messageIdentifier, spaceName, out Message existingMessage))
                {
                    this.ImportNewSpaceMessage(internalSpaceMessage, spaceName, messageIdentifier, googleDriveFileImporter);
                }
                else
                {
                    this.AddReactions(internalSpaceMessage, messageIdentifier, existingMessage);
                    this.RecordQuotedMessage(internalSpaceMessage, existingMessage);
                }
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Error importing messages to space with Id {spaceName}", spaceName);
            // Rethrown so the calling import method stops before FinaliseSpace. ImportMessages
            // then records the whole space as Failed.
            throw;
        }
    }

    /// <summary>
    /// Returns an UploadState that carries either an attachment data reference from a direct Chat
    /// upload or the result of a document-upload fallback.
    /// </summary>
    public override UploadState UploadAttachment(InternalSpaceMessageAttachment attachment, string spaceName, Stream stream, GoogleDriveFileImporter googleGoogleDriveFileImporter, string attachmentDestinationEmail, IGoogleHangoutsServiceWrapper googleHangoutsServiceWrapper)
    {
        ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
        ThrowIf.Argument.IsNull(stream, nameof(stream));
        ThrowIf.Argument.IsNull(googleGoogleDriveFileImporter, nameof(googleGoogleDriveFileImporter));

        var result = new UploadState();
        AttachmentDataRef attachmentDataRef;

        var convertedMember = AsGoogleId(attachmentDestinationEmail, this._destinationHangoutUserEmail);
        
        // The sender is the destination user, so the file is uploaded through this importer's own
        // wrapper.
        if (convertedMember.GetMatchesAuthEmail())
        {
            // CONTENT-sourced attachments are rejected on both direct-upload paths. The document
            // fallbacks below run before this check in the else branch.
            if (attachment.Source == SpaceAttachmentTypeEnum.CONTENT)
            {
                throw new GoogleImporterException("Attachment source type not supported");
            }

            attachmentDataRef = TaskHelper.ExecuteSyncTask(() =>
                //use service account to upload attachments
                this.googleHangoutsServiceWrapper.UploadAttachment(attachment.FileName, spaceName, stream, attachment.ContentType)
            );
        }
        else
        {
            // The service lookup uses the original, unmapped email. With no service for that
            // sender, the file goes through the Drive document upload and returns early, so no
            // success result from the end of this method is saved.
            if (!this.ServicesByEmail.TryGetValue(convertedMember.GetOriginalMember(), out var fileImporterService))
            {
                UploadAttachmentDocument(attachment, stream, result, this.googleDriveFileImporter, true, attachmentDestinationEmail);
                return result;
            }

            // Bot services take the same document fallback as senders who have no service.
            if (fileImporterService.IsBot)
            {
                UploadAttachmentDocument(attachment, stream, result, this.googleDriveFileImporter, true, attachmentDestinationEmail);
                return result;
            }

            if (attachment.Source == SpaceAttachmentTypeEnum.CONTENT)
            {
                throw new GoogleImporterException("Attachment source type not supported");
            }
            attachmentDataRef = TaskHelper.ExecuteSyncTask(() =>
                //use mapped user importer service
                fileImporterService.UploadAttachment(attachment.FileName, spaceName, stream, attachment.ContentType)
            );
        }

        // Success is recorded under a record id built from the attachment Name, and only on the
        // two direct-upload paths.
        ItemResult.SaveOtherImportResult(Configuration, UserStatistics, GoogleSpacesHelper.BuildRecordId(attachment.Name, ImportName), ImportName, "Message Attachment Created", null, ItemResult.RESULT_SUCCESS);
        result.SetAttachmentDataRef(attachmentDataRef);
        return result;
    }

    private void importGroupChatSpace(InternalSpace internalSpace, string exportedId)
    {
        // The previous status is saved here and restored in finally, including on an early return
        // or an exception.
        var state = UserStatistics?.Status;
        UserStatistics?.UpdateStatus("Waiting for " + internalSpace.SourceId + " to complete");
        try
        {

            // The lock is keyed on the source space id and held until the method returns. It
            // covers space creation, message import and finalization. The "Waiting for" status
            // stays visible until this call returns.
            using var _ = LockManager.AquireLock(new InternalDocument(), ImportName, Configuration.MigrationPlatform,
                internalSpace.SourceId);

            UserStatistics?.UpdateStatus("Migrating Group conversations for: " + internalSpace.SourceId);

            // set state in local cache
            this.LoadSpaceMapping(internalSpace.SourceId);

            // Sets up services for every member email. Null members contribute null entries to the
            // list.
            GoogleSpacesHelper.InitialiseServicesCacheFromEmails(ServicesByEmail,
                UserEmailIds, internalSpace.Members.Select(_ => _?.Email).ToList(), Configuration);

            // Copied before the source user is removed, so the saved Members string still lists
            // every participant.
            var members = new List<InternalSpaceMember>(internalSpace.Members.ToList());

            // Removing the source user changes the loaded space. FinaliseSpace and the read-access
            // step later see the list without that user.
            var sourceHangoutUser = internalSpace.Members.FirstOrDefault(_ => string.Equals(_.Email, _sourceHangoutUserEmail, StringComparison.OrdinalIgnoreCase));

            if (sourceHangoutUser != null)
            {
                internalSpace.Members.Remove(sourceHangoutUser);
            }

            Space destinationSpace = null;
            string destinationSpaceName = string.Empty; //destination space name is used to get the message if it exists

            // An existing mapping is reused only when its SourceId equals this space's id, with a
            // case-sensitive comparison. Otherwise a new destination space is created.
            if (SpaceMapping != null &&
                string.Equals(SpaceMapping.SourceId, internalSpace.SourceId))
            {
                destinationSpaceName = SpaceMapping.DestinationId;
            }

            if (SpaceMapping == null)
            {
                SpaceMapping = new InternalSpaceToSpaceMapping(Configuration, ImportName, null);
            }

            // An empty name means no usable mapping exists, so a destination space is built from
            // the source space and its first cached message.
            if (string.IsNullOrEmpty(destinationSpaceName))
            {
                var firstMessage =
                    GoogleSpacesHelper.GetFirstInternalSpaceMessage(Configuration, ImportName, internalSpace);

                var space = MessageBuilder.BuildSpace(internalSpace, true, firstMessage);

                destinationSpace = this.googleHangoutsServiceWrapper.CreateSpace(space);

                // If creation fails, the space is recorded as Failed and the method returns
                // without importing messages or finalizing.
                if (destinationSpace == null)
                {
                    logger.Trace(
                        "Unable to create space for members {internalSpace.Members}",
                        internalSpace.Members);

                    ItemResult.SaveOtherImportResult(Configuration, UserStatistics, exportedId, ImportName, "Failed", null, ItemResult.RESULT_FAILURE);
                    return;
                }

                // For example, source id S1 and destination name spaces/D1 give the mapping id
                // S1_spaces/D1.
                SpaceMapping.Id = internalSpace.SourceId + "_" + destinationSpace.Name;
                SpaceMapping.UserId = ImportName;
                SpaceMapping.SourceId = internalSpace.SourceId;
                SpaceMapping.DestinationId = destinationSpace.Name;
                SpaceMapping.IsFinalized = false;
                // The configured start date is stored in UTC.
                SpaceMapping.ChatMessagesFromDate = Configuration.ChatMessagesFromDate.ToUniversalTime();
                SpaceMapping.Members = string.Join(", ", members.Select(_ => _.Email));
                SpaceMapping.Created = DateTime.UtcNow;
                SpaceMapping.Type = SpaceType.GROUP_CHAT.ToString();

                // The mapping is saved before any messages are imported, so a rerun after a
                // failure takes the Already Exists branch and resumes in the same destination
                // space.
                this.SaveSpaceMapping();

                ItemResult.SaveOtherImportResult(Configuration, UserStatistics, exportedId, ImportName, "Created", null, ItemResult.RESULT_SUCCESS);
            }
            else
            {
                logger.Trace("Direct Message Space with user already exists");
                ItemResult.SaveOtherImportResult(Configuration, UserStatistics, exportedId, ImportName, "Already Exists", null, ItemResult.RESULT_SUCCESS_EXISTS);
            }

            // Both branches leave SpaceMapping.DestinationId set, so messages always go to the
            // created or reused space.
            this.ProcessPair(SpaceMapping.DestinationId, internalSpace.SourceId);

            this.FinaliseSpace(internalSpace, exportedId);
        }
        finally
        {
            UserStatistics?.UpdateStatus(state);
        }
    }

    #region PRIVATE

    /// <summary>
    /// Grants every mapped space member reader access to the files uploaded for this space. The
    /// destination user acts as both the owner and the caller.
    /// </summary>
    private void ApplyAclsToUploadedFiles(InternalSpace internalSpace, List<InternalDocumentRecord> documents)
    {
        try
        {
            if (internalSpace is null)
            {
                logger.Trace("Unable to apply permissions to uploaded files because internal space is null");
                return;
            }

            if (documents is null)
            {
                logger.Trace("Unable to apply permissions to uploaded files because uploaded documents are null");
                return;
            }

            var acls = new List<AclItem>();

            foreach (var member in internalSpace.Members)
            {
                var memberEmail = member.Email;
                // The email is domain-mapped before the cache lookup, and the ACL uses the mapped
                // address. Members absent from UserEmailIds get no access.
                DomainReplacer.ReplaceDomainAddreses(ref memberEmail, DomainReplacementType.UserMapping, Configuration);
                if (UserEmailIds.TryGetValue(memberEmail, out _))
                {
                    acls.Add(new AclItem
                    {
                        Role = "reader",
                        User = memberEmail,
                        Scope = "user"
                    });
                }
                else
                {
                    logger.Trace("Unable to find user {memberEmail} in cached users", memberEmail);
                }
            }

            // If no member qualifies, the method returns before the cached documents for this
            // space are removed.
            if (!acls.Any())
            {
                logger.Trace("No users found in cached users for space {spaceId}", internalSpace.SourceId);
                return;
            }

            foreach (var document in documents)
            {
                // Each file has its own try, so one failed permission change does not stop the
                // remaining files.
                try
                {
                    // Only the file Id is needed to address the Drive file, and MimeType is set to
                    // an empty string.
                    var file = new Google.Apis.Drive.v2.Data.File
                    {
                        Id = document.Id,
                        MimeType = ""
                    };

                    var internalDocument = new InternalDocument
                    {
                        Id = document.Id,
                        OwnerEmail = this._destinationHangoutUserEmail,
                        AclList = acls
                    };

                    this.googleDriveFileImporter.ApplyFileUserAcls(internalDocument, file, this._destinationHangoutUserEmail, this._destinationHangoutUserEmail, acls);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Unable to apply permissions to uploaded file {fileId}", document.Id);
                }
            }

            // clear the local cache
            this.DocumentRecordsByKey.Remove(SpaceMapping.DestinationId);

        }
        catch (Exception ex)
        {
            // Any other failure is logged and not rethrown, so finalization still completes.
            logger.Error(ex, "Unable to apply permissions to uploaded files");
        }
    }

    /// <summary>
    /// Follows the same steps as importGroupChatSpace, but also requires exactly one remaining
    /// member once the source user is removed.
    /// </summary>
    private void importDirectMessageSpace(InternalSpace internalSpace, string exportedId)
    {
        var state = UserStatistics?.Status;
        UserStatistics?.UpdateStatus("Waiting for " + internalSpace.SourceId + " to complete");
        try
        {

            using var _ = LockManager.AquireLock(new InternalDocument(), ImportName, Configuration.MigrationPlatform,
                internalSpace.SourceId);

            UserStatistics?.UpdateStatus("Migrating 1-2-1 conversations for: " + internalSpace.SourceId);

            // set state in cache
            this.LoadSpaceMapping(internalSpace.SourceId);

            GoogleSpacesHelper.InitialiseServicesCacheFromEmails(ServicesByEmail,
                UserEmailIds, internalSpace.Members.Select(_ => _?.Email).ToList(), Configuration);

            var members = new List<InternalSpaceMember>(internalSpace.Members.ToList());

            var srcHangoutUser = internalSpace.Members.FirstOrDefault(_ => string.Equals(_.Email, _sourceHangoutUserEmail, StringComparison.OrdinalIgnoreCase));

            if (srcHangoutUser != null)
            {
                internalSpace.Members.Remove(srcHangoutUser);
            }

            // Two members including the source user leave one, which passes. Three members leave
            // two, and a two-member space without the source user also leaves two. Both of those
            // are rejected.
            if (internalSpace.Members.Count != 1)
            {
                var exception = new ArgumentException("Cannot resolve all members in space with source Id", nameof(internalSpace.SourceId));
                logger.Trace(exception, "Skipping");
                // Records Failed for the space id and for each of its message ids, then returns
                // without creating a space.
                this.finaliseSpaceError(internalSpace, false, exception);
                return;
            }

            var memberEmail = internalSpace.Members[0].Email;

            // The mapped address is used only in the "already exists" trace below.
            DomainReplacer.ReplaceDomainAddreses(ref memberEmail, DomainReplacementType.UserMapping, Configuration);

            Space destinationSpace = null;
            var destinationSpaceName = string.Empty; //destination space name is used to get the message if the space exists

            if (SpaceMapping != null &&
                string.Equals(SpaceMapping.SourceId, internalSpace.SourceId))
            {
                destinationSpaceName = SpaceMapping.DestinationId;
            }

            if (SpaceMapping == null)
            {
                SpaceMapping = new InternalSpaceToSpaceMapping(Configuration, ImportName, null);
            }

            if (string.IsNullOrEmpty(destinationSpaceName))
            {
                var firstMessage = GoogleSpacesHelper.GetFirstInternalSpaceMessage(Configuration, ImportName, internalSpace);

                var space = MessageBuilder.BuildSpace(internalSpace, true, firstMessage);

                destinationSpace = this.googleHangoutsServiceWrapper.CreateSpace(space);

                if (destinationSpace == null)
                {
                    logger.Trace(
                        "Unable to create space for members {internalSpace.Members}",
                        internalSpace.Members);

                    ItemResult.SaveOtherImportResult(Configuration, UserStatistics, exportedId, ImportName, "Failed", null, ItemResult.RESULT_FAILURE);
                    return;
                }

                SpaceMapping.Id = internalSpace.SourceId + "_" + destinationSpace.Name;
                SpaceMapping.UserId = ImportName;
                SpaceMapping.SourceId = internalSpace.SourceId;
                SpaceMapping.DestinationId = destinationSpace.Name;
                SpaceMapping.IsFinalized = false;
                SpaceMapping.ChatMessagesFromDate = Configuration.ChatMessagesFromDate.ToUniversalTime();
                SpaceMapping.Members = string.Join(", ", members.Select(doc => doc.Email));
                SpaceMapping.Created = DateTime.UtcNow;
                // Stored as DM, unlike the GROUP_CHAT value used by the group import.
                SpaceMapping.Type = SpaceType.DM.ToString();

                this.SaveSpaceMapping();

                ItemResult.SaveOtherImportResult(Configuration, UserStatistics, exportedId, ImportName, "Created", null, ItemResult.RESULT_SUCCESS);

            }
            else
            {
                logger.Trace("Direct Message Space with user {memberEmail} already exists", memberEmail);
                ItemResult.SaveOtherImportResult(Configuration, UserStatistics, exportedId, ImportName, "Already Exists", null, ItemResult.RESULT_SUCCESS_EXISTS);
            }

            this.ProcessPair(SpaceMapping.DestinationId, internalSpace.SourceId);

            this.FinaliseSpace(internalSpace, exportedId);
        }
        finally
        {
            UserStatistics?.UpdateStatus(state);
        }
    }

    /// <summary>
    /// Runs only when finalize mode is enabled in the configuration and the mapping has a
    /// destination id. In all other cases it does nothing.
    /// </summary>
    private void FinaliseSpace(InternalSpace internalSpace, string exportedId)
    {
        logger.Trace("Finalise space Id:{InternalSpaceIId}, Type:{InternalSpaceType}, Members :{InternalSpaceMembersCount}", internalSpace.Id, internalSpace.SpaceType, internalSpace.Members.Count);

        if (Configuration.GoogleSpacesFinalizeImportModeMigration &&
            this.SpaceMapping.DestinationId != null)
        {

            // A second lock, keyed on the destination space name, is taken while the source-id
            // lock from the caller is still held.
            using var _ = LockManager.AquireLock(new InternalDocument(), ImportName, Configuration.MigrationPlatform,
                this.SpaceMapping.DestinationId);

            logger.Trace("Finalizing space with Id {SpaceId}", SpaceMapping.DestinationId);

            // Finalization is tried only once per mapping. IsFinalized and FinalizedDate are set
            // only when FinalizeSpace returns true.
            if (!SpaceMapping.IsFinalized)
            {
                if (GoogleSpacesHelper.FinalizeSpace(
                    googleHangoutsServiceWrapper,
                    exportedId,
                    SpaceMapping.DestinationId))
                {
                    SpaceMapping.IsFinalized = true;
                    SpaceMapping.FinalizedDate = DateTime.UtcNow;
                }
            }

            // save finalize status
            this.SaveSpaceMapping();

            // handle members those are not added in any case
            this.PopulateMemberShips(internalSpace.Members, SpaceMapping.DestinationId, SpaceMapping.IsFinalized, googleHangoutsServiceWrapper);

            // If the bot cannot be added, an exception is thrown. It leaves the import method and
            // ImportMessages records the space as Failed.
            if (!this.AddBotToFinalizedSpace(SpaceMapping.DestinationId, SpaceMapping.IsFinalized, googleHangoutsServiceWrapper))
            {
                throw new GoogleImporterException($"Space has been finalized and BOT can not be added by : {googleHangoutsServiceWrapper.UserEmail}");
            }

            // Read access is applied only if documents were recorded under this destination
            // space's name during the message import.
            if (this.DocumentRecordsByKey.TryGetValue(SpaceMapping.DestinationId,
                    out var builtSpaceDocuments))
            {
                ApplyAclsToUploadedFiles(internalSpace, builtSpaceDocuments);
            }


        }
    }

    /// <summary>
    /// With alreadyExisted true, the space and messages are recorded as "Already Exists" with the
    /// exists result. Otherwise they are recorded as "Failed" with the failure result and the
    /// optional exception.
    /// </summary>
    private void finaliseSpaceError(InternalSpace internalSpace, bool alreadyExisted, Exception exception = null)
    {
        var status = alreadyExisted ? "Already Exists" : "Failed";
        var error = alreadyExisted ? ItemResult.RESULT_SUCCESS_EXISTS : ItemResult.RESULT_FAILURE;

        // The space result uses internalSpace.Id rather than the exported id that ImportMessages
        // uses.
        ItemResult.SaveOtherImportResult(Configuration, UserStatistics, internalSpace.Id, ImportName, status, exception, error);

        // Each message id of the space gets the same status, so the whole space is marked
        // consistently.
        foreach (var id in internalSpace.Messages)
        {
            ItemResult.SaveChatMessageImportResult(Configuration, UserStatistics, GoogleSpacesHelper.BuildRecordId(id, ImportName), ImportName, status, exception, error);
        }
    }

    /// <summary>
    /// Returns whether the domain-mapped member equals authEmail, ignoring case, along with both
    /// the original and the mapped address. The original address is the ServicesByEmail lookup key
    /// in UploadAttachment.
    /// </summary>
    private RequestSettings AsGoogleId(string member, string authEmail)
    {
        var convertedSpaceMember = member;
        DomainReplacer.ReplaceDomainAddreses(ref convertedSpaceMember, DomainReplacementType.UserMapping, this.Configuration);
        return new RequestSettings(string.Equals(convertedSpaceMember, authEmail, StringComparison.OrdinalIgnoreCase), member, convertedSpaceMember);
    }

    #endregion
}
