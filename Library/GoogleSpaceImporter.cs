/*
 * Imports exported Google Chat spaces into Google Chat. For each exported id it loads the stored
 * space and picks a manager whose chat service acts for the space. It then creates the destination
 * space, unless the saved mapping already names one, and copies messages, threads and reactions
 * through ProcessPair. In finalize mode it also finalizes the import, adds members and updates
 * permission settings. The hangoutsService field is resolved once per space and then read by
 * ProcessPair, CreateMemberShips and UpdateSpacePermissions, so those calls must follow
 * resolution. Bot uploads go to a separate attachment shared drive, and its members are granted
 * access only after the first such upload.
 */
using System.Net;
using System.Text.Json;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.MaaS;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.HangoutsApi;
using MelveVia.Migrate.Migration.Google.Import.Spaces;
using MelveVia.Migrate.Migration.Google.Import.Spaces.Interfaces;
using Google.Apis.Drive.v2;
using Google.Apis.HangoutsChat.v1.Data;
using NLog;
using Space = Google.Apis.HangoutsChat.v1.Data.Space;

internal sealed partial class GoogleSpaceImporter : SpaceImporterBase, IGoogleSpacesToSpacesImporter
{
    /// <summary>
    /// Drive importer for a copy of the user configuration whose ImportName carries the suffix
    /// "_Space_Attachments", e.g. "imp1" becomes "imp1_Space_Attachments". It receives attachments
    /// uploaded by a bot service.
    /// </summary>
    private readonly GoogleDriveImporter _sharedDriveService;
    /// <summary>
    /// Set on the first bot attachment upload and never reset, so it holds across all spaces
    /// handled by this instance; CreateMemberShips returns early while it is false.
    /// </summary>
    private bool _attachmentDriveCreated;
    /// <summary>
    /// Reassigned for each space in ImportSpace or DeterminePrimaryManager; the later per-space
    /// steps act through whatever service it last held.
    /// </summary>
    protected IGoogleHangoutsServiceWrapper? hangoutsService;
    private readonly DriveService _driveService;
    private bool _canCreateDrives = true;

    public GoogleSpaceImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics) :
        base(configuration, userConfiguration, userStatistics)
    {
        var googleAdminService = GoogleAdminServiceFactory.GetAdminService(configuration, configuration.GMailDomain, configuration.GMailAdminName!, false);
        // The serialize and deserialize round trip yields a separate object, so changing
        // ImportName on the copy leaves userConfiguration untouched.
        var sharedDriveConfiguration = JsonSerializer.Deserialize<UserConfiguration>(JsonSerializer.Serialize(userConfiguration));
        sharedDriveConfiguration!.ImportName = userConfiguration.ImportName + "_Space_Attachments";
        _sharedDriveService = new GoogleDriveImporter(configuration, sharedDriveConfiguration, googleAdminService, new GoogleDriveAclReader(configuration, false), true);

        var googleServiceFactory = new GoogleServiceFactory(configuration);
        // Admin Drive service, used in ImportSpace to ask whether shared drives can be created.
        _driveService = googleServiceFactory.Drive(configuration.GMailAdminName!, false);
    }

    private static readonly Logger Log = LogManager.GetLogger("GoogleSpacesToSpacesImporter");

    /// <summary>
    /// Imports a space from Google Chat
    /// </summary>
    public void ImportSpace(List<string> exportedIds)
    {
        ThrowIf.Argument.IsNull(exportedIds);
        UserStatistics.UpdateStatus("Importing Space...", MigrationState.Processing);

        try
        {
            var aboutRequest = _driveService.About.Get();
            aboutRequest.Fields = "canCreateDrives";
            var about = aboutRequest.ExecuteWithRetry(Configuration);
            // Only an explicit false clears the flag; a missing value keeps the default true.
            if (about.CanCreateDrives.HasValue && about.CanCreateDrives.Value == false) { _canCreateDrives = false; }

            // Each id has its own try block, so one failing space records a 500 result and the
            // loop moves on; the outer catch only logs errors raised before the loop, such as the
            // about request.
            foreach (string exportedId in exportedIds)
            {
                try
                {
                    var internalSpace = ObjectLoader.Load<InternalSpace>(exportedId, Configuration, ImportName);
                    // Ids that fail to load or have any SpaceType other than Space are skipped
                    // with a warning and no import result.
                    if (internalSpace is null || internalSpace.SpaceType != SpaceType.Space)
                    {
                        Log.Warn("Skipping space with Id {id} because it is not a space", exportedId);
                        continue;
                    }

                    // The loaded mapping is trusted below only when its SourceId equals this
                    // space's source id.
                    LoadSpaceMapping(internalSpace.SourceId);

                    // Initialise the service cache for the space members
                    GoogleSpacesHelper.InitialiseServicesCacheFromEmails(ServicesByEmail,
                        UserEmailIds,
                        internalSpace.Members.Select(x => x?.Email).ToList(), Configuration);

                    // Get the manager email for the space
                    if (!DeterminePrimaryManager(internalSpace, out var managerEmail, out var managerEmails))
                    {
                        // DeterminePrimaryManager has already set hangoutsService to the admin's
                        // service or thrown, and managerEmail is switched to the admin name for
                        // the lookup below.
                        Log.Warn($"Unable to resolve any manager emails for space '{internalSpace.Name}'. Manager emails : {managerEmails}. Setting manager email as : {Configuration.GMailAdminName}");
                        managerEmail = Configuration.GMailAdminName;
                    }

                    // Resolve the Google chat service for the manager email
                    if (
                        !ServicesByEmail.TryGetValue(managerEmail!, out hangoutsService!) &&
                        !ServicesByEmail.TryGetValue(GoogleSpacesHelper.GetAdminKey(managerEmail), out hangoutsService!)
                    )
                    {
                        // Reached when neither the plain email nor its admin key form has a
                        // service; a 500 result is saved and the space is skipped.
                        var message = $"Unable to resolve Google Hangouts service for Space manager {managerEmail}";
                        Log.Trace(message);
                        ItemResult.SaveOtherImportResult(Configuration, UserStatistics, exportedId, ImportName, message, null, (int)HttpStatusCode.InternalServerError);
                        continue;
                    }

                    string existingSpaceName = string.Empty;
                    if (SpaceMapping != null &&
                        string.Equals(SpaceMapping.SourceId, internalSpace.SourceId))
                    {
                        existingSpaceName = SpaceMapping.DestinationId;
                    }

                    // An empty name means no matching mapping exists, so a new destination space
                    // is created; otherwise the mapped one is reused.
                    if (string.IsNullOrEmpty(existingSpaceName))
                    {
                        // Build the space
                        var firstMessage = GoogleSpacesHelper.GetFirstInternalSpaceMessage(Configuration, ImportName, internalSpace);
                        var space = MessageBuilder.BuildSpace(internalSpace, UserConfig.ImportName, true, firstMessage);

                        // Create the space in Google Hangouts
                        var googleSpace = hangoutsService.CreateSpace(space);
                        // A null result from CreateSpace counts as failure, is recorded as 500,
                        // and no mapping is written.
                        if (googleSpace == null)
                        {
                            var message = $"Unable to create space with Source Id {internalSpace.SourceId} in destination";
                            Log.Trace(message);
                            ItemResult.SaveOtherImportResult(Configuration, UserStatistics, exportedId, ImportName, message, null, (int)HttpStatusCode.InternalServerError);
                            continue;
                        }

                        // Save the mapping
                        ItemResult.SaveOtherImportResult(Configuration, UserStatistics, exportedId, ImportName, $"Space: {googleSpace.DisplayName}", null, (int)HttpStatusCode.OK);
                        // The id joins source and destination, e.g. source "S1" and name
                        // "spaces/AAA" give "S1_spaces/AAA".
                        SpaceMapping!.Id = internalSpace.SourceId + "_" + googleSpace.Name;
                        SpaceMapping.SourceId = internalSpace.SourceId;
                        SpaceMapping.DestinationId = googleSpace.Name;
                        SpaceMapping.Members = string.Join(", ", internalSpace.Members.Select(x => x.Email));
                        SpaceMapping.UserId = ImportName;
                        SpaceMapping.Created = DateTime.UtcNow;
                        // Starting unfinalized lets the finalize step below run for a newly
                        // created space.
                        SpaceMapping.IsFinalized = false;
                        SpaceMapping.ChatMessagesFromDate = Configuration.ChatMessagesFromDate.ToUniversalTime();
                        SpaceMapping.Type = SpaceType.Space.ToString();
                        // Saving right after creation lets a later run find the mapping and reuse
                        // the space instead of creating a second one.
                        SaveSpaceMapping();
                    }
                    else
                    {
                        Log.Trace("Space with Destination Id {_internalSpaceToSpaceMapping.DestinationId} already exists", SpaceMapping!.DestinationId);
                        // Reuse is recorded with status 201, while a new space is recorded with
                        // 200.
                        ItemResult.SaveOtherImportResult(Configuration, UserStatistics, exportedId, ImportName, $"Space: {internalSpace.Name}", null, (int)HttpStatusCode.Created);
                    }

                    // Messages are copied for both new and reused spaces, through the manager
                    // service resolved above.
                    ProcessPair(SpaceMapping.DestinationId, internalSpace.SourceId);

                    if (Configuration.GoogleSpacesFinalizeImportModeMigration)
                    {
                        // Finalize the space
                        if (!SpaceMapping.IsFinalized && GoogleSpacesHelper.FinalizeSpace(hangoutsService, exportedId, SpaceMapping.DestinationId))
                        {
                            SpaceMapping.IsFinalized = true;
                            SpaceMapping.FinalizedDate = DateTime.UtcNow;
                        }

                        // Apply the memberships to the space
                        CreateMemberShips(internalSpace, SpaceMapping.IsFinalized);

                        // Now update space settings
                        UpdateSpacePermissions(internalSpace);
                    }

                    // This second save keeps the finalize state and any other changes made since
                    // the first save.
                    SaveSpaceMapping();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Unexpected error while trying to import Google Space: {spaceId}", exportedId);
                    ItemResult.SaveOtherImportResult(Configuration, UserStatistics, exportedId, ImportName, "Failed", ex, (int)HttpStatusCode.InternalServerError);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unexpected error while processing Space migration");
        }
    }

    /// <summary>
    /// Builds an update that touches only permission settings and sends it when the request, its
    /// Space and its update mask are all present. Any missing part is logged and the call is
    /// skipped. Errors are logged and not rethrown, so a permission failure does not fail the space
    /// import.
    /// </summary>
    private void UpdateSpacePermissions(InternalSpace internalSpace)
    {
        try
        {
            var updateRequest = GoogleChatSpacePermissionHelper.CreatePermissionOnlyUpdateSpace(internalSpace.PermissionSettings, SpaceMapping!.DestinationId, null);
            bool update = true;
            if (updateRequest == null)
            {
                Log.Warn("No permissions to update for space with Id {spaceId}", SpaceMapping.DestinationId);
                update = false;
            }

            // The null-conditional checks still run when updateRequest is null, so each missing
            // part logs its own warning.
            if (updateRequest?.Space == null)
            {
                Log.Warn("No space to update permissions for space with Id {spaceId}", SpaceMapping.DestinationId);
                update = false;
            }

            if (string.IsNullOrEmpty(updateRequest?.UpdateMaskString))
            {
                Log.Warn("No update mask to update permissions for space with Id {spaceId}", SpaceMapping.DestinationId);
                update = false;
            }

            if (update)
            {
                Log.Trace("Updating space permissions for space with Id {spaceId}", SpaceMapping.DestinationId);
                hangoutsService!.UpdateSpace(SpaceMapping.DestinationId, updateRequest!.Space, updateRequest.UpdateMaskString);
            }
            else
            {
                Log.Trace("No permissions to update for space with Id {spaceId}", SpaceMapping.DestinationId);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error updating space permissions for space with Id {spaceId}", SpaceMapping!.DestinationId);
        }
    }

    /// <summary>
    /// Adds the space members and the bot, then grants the members access to the attachment shared
    /// drive when one exists.
    /// </summary>
    private void CreateMemberShips(InternalSpace internalSpace, bool isFinalized)
    {
        HashSet<string> memberships = PopulateMemberShips(internalSpace.Members, SpaceMapping!.DestinationId, isFinalized, hangoutsService!);
        if (!AddBotToFinalizedSpace(SpaceMapping.DestinationId, SpaceMapping.IsFinalized, hangoutsService!))
        {
            // The exception propagates to the per-space catch in ImportSpace, which records the
            // space as failed.
            throw new GoogleImporterException($"Space has been finalized and BOT can not be added by : {hangoutsService!.UserEmail}");
        }

        // When no bot upload has happened there is no attachment drive, so members are not granted
        // access.
        if (!_attachmentDriveCreated) { return; }

        // Each member is saved with the "fileOrganizer" role and "user" type, and the same set is
        // then imported as shared drive members.
        InternalTeamDriveMembers internalTeamDriveMembers = new(Configuration, UserConfig.ImportName)
        {
            Id = UserConfig.ExportName + "_" + UserConfig.ImportName
        };

        foreach (string email in memberships)
        {
            internalTeamDriveMembers.AddMember(email, "fileOrganizer", "user", string.Empty);
        }

        internalTeamDriveMembers.Save();
        _sharedDriveService.ImportSharedDriveMembers(memberships, true);
    }

    /// <summary>
    /// Copies cached source messages into the destination space in two passes, ordered by
    /// CreatedDateTime: first the normal cache, then the messages flagged for retry. Only the first
    /// pass records thread names and quoted messages. Exceptions are logged and rethrown to the
    /// caller.
    /// </summary>
    public override void ProcessPair(string spaceName, string sourceId)
    {
        ThrowIf.Argument.IsEmpty(spaceName);
        ThrowIf.Argument.IsNull(sourceId);

        try
        {
            // hangoutsService must have been resolved by ImportSpace before this is called.
            if (hangoutsService == null)
            {
                Log.Error("Unable to resolve service for space with Id {spaceName}", spaceName);
                return;
            }

            // ExistingMessages is filled here, newest first by createTime, before the loops that
            // call TryHandleExistingMessage.
            hangoutsService.GetSpaceMessages(spaceName, ExistingMessages, null, 1000, "createTime DESC");
            foreach (var messageId in GoogleSpacesHelper.GetInternalSpaceMessageCache(Configuration, [nameof(InternalSpaceMessage.CreatedDateTime)], ImportName, false, sourceId))
            {
                if (string.IsNullOrEmpty(messageId))
                {
                    Log.Warn("Skipping empty messageId for space {spaceName}", spaceName);
                    continue;
                }

                var message = GoogleSpacesHelper.LoadInternalSpaceMessage(Configuration, ImportName, messageId);
                if (message is null)
                {
                    // A cached id whose message cannot be loaded gets a 500 result and is skipped.
                    ItemResult.SaveChatMessageImportResult(Configuration, UserStatistics, GoogleSpacesHelper.BuildRecordId(messageId, ImportName), ImportName, "Failed to load message from cache", null, (int)HttpStatusCode.InternalServerError);
                    continue;
                }

                var name = MessageBuilder.BuildSpaceMessageIdentifier(message.Id);
                if (!TryHandleExistingMessage(message, name, spaceName, out Message? messageResult))
                {
                    // Failed messages are handed to SpaceMessageFailed, and their quotes and
                    // reactions are not processed.
                    SpaceMessageFailed(message, spaceName, name);
                    continue;
                }

                if (messageResult != null)
                {
                    // Only the first destination thread name seen for a source ThreadId is kept,
                    // so later messages in that thread map to the same destination thread.
                    if (messageResult.Thread?.Name != null && !MessageThreadIdMap.ContainsKey(message.ThreadId))
                    {
                        MessageThreadIdMap.Add(message.ThreadId, messageResult.Thread.Name);
                    }
                }

                RecordQuotedMessage(message, messageResult);
                AddReactions(message, name, messageResult);
            }

            // Load any failed messages again
            foreach (var messageId in GoogleSpacesHelper.GetInternalSpaceMessageCache(Configuration, [nameof(InternalSpaceMessage.CreatedDateTime)], ImportName, true, sourceId))
            {
                if (string.IsNullOrEmpty(messageId))
                {
                    Log.Warn("Skipping empty messageId for space {spaceName}", spaceName);
                    continue;
                }

                var message = GoogleSpacesHelper.LoadInternalSpaceMessage(Configuration, ImportName, messageId);
                if (message is null)
                {
                    ItemResult.SaveChatMessageImportResult(Configuration, UserStatistics, GoogleSpacesHelper.BuildRecordId(messageId, ImportName), ImportName, "Failed to load message from cache", null, (int)HttpStatusCode.InternalServerError);
                    continue;
                }

                var name = MessageBuilder.BuildSpaceMessageIdentifier(message.Id);
                if (!TryHandleExistingMessage(message, name, spaceName, out Message? messageResult))
                {
                    SpaceMessageFailed(message, spaceName, name);
                    continue;
                }

                AddReactions(message, name, messageResult);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error importing messages to space with Id {spaceName}", spaceName);
            throw;
        }
    }

    /// <summary>
    /// A bot service stores the attachment in the attachment shared drive. Any other service
    /// uploads it straight into the space, except Drive-sourced attachments, which throw.
    /// </summary>
    public override UploadState? UploadAttachment(InternalSpaceMessageAttachment attachment, string spaceName,
        Stream attachmentStream, GoogleDriveFileImporter driveFileImporter, string userIdentifier, IGoogleHangoutsServiceWrapper googleService)
    {
        var attachmentResult = new UploadState();
        if (googleService.IsBot)
        {
            // Statistics are applied to the drive importer only once, on the first bot upload, and
            // that same moment enables drive membership in CreateMemberShips.
            if (!_attachmentDriveCreated)
            {
                _sharedDriveService.ApplyStatistics(UserStatistics, true, true);
                _attachmentDriveCreated = true;
            }

            return UploadAttachmentDocument(attachment, attachmentStream, attachmentResult, _sharedDriveService.GetImportLog(), false, userIdentifier);
        }

        if (attachment.Source == SpaceAttachmentTypeEnum.Drive)
        {
            throw new GoogleImporterException("Attachment source type not supported");
        }

        // Upload the attachment to the space
        var uploadResult = TaskHelper.ExecuteSyncTask(() => googleService.UploadAttachment(attachment.FileName, spaceName, attachmentStream, attachment.ContentType));
        ItemResult.SaveOtherImportResult(Configuration, UserStatistics, GoogleSpacesHelper.BuildRecordId(attachment.Name, ImportName), ImportName, "Message Attachment Created", null, (int)HttpStatusCode.OK);
        attachmentResult.SetAttachmentDataRef(uploadResult);
        return attachmentResult;
    }

    /// <summary>
    /// Returns true for the first ROLE_MANAGER member, in member order, whose domain-replaced email
    /// appears in UserEmailIds. It returns that member's original email, not the replaced one, and
    /// leaves hangoutsService untouched. When none match, it sets hangoutsService to the admin's
    /// service, or throws if none exists, and returns false.
    /// </summary>
    private bool DeterminePrimaryManager(InternalSpace internalSpace, out string? managerEmail, out string? managerEmails)
    {
        var sbManagerEmails = new System.Text.StringBuilder();
        foreach (var member in internalSpace.Members.Where(m => string.Equals(m.Role, "ROLE_MANAGER")))
        {
            var replaceEmail = member.Email;
            DomainReplacer.ReplaceDomainAddreses(ref replaceEmail, DomainReplacementType.AdOfSender, Configuration);
            if (UserEmailIds.TryGetValue(replaceEmail, out string? primaryEmail))
            {
                Log.Trace("Resolved manager email {managerEmail} for space {internalSpace.Name}", replaceEmail, internalSpace.Name);
                managerEmail = member.Email;
                managerEmails = null;
                return true;
            }

            sbManagerEmails.Append($"{replaceEmail},");
            Log.Warn("Unable to resolve manager email {managerEmail} for space {internalSpace.Name}", replaceEmail, internalSpace.Name);
        }

        managerEmail = null;
        managerEmails = sbManagerEmails.ToString().TrimEnd(',');
        if (!ServicesByEmail.TryGetValue(GoogleSpacesHelper.GetAdminKey(Configuration.GMailAdminName), out hangoutsService!))
        {
            throw new GoogleImporterException("Unable to resolve Hangout service for user " + Configuration.GMailAdminName + ".");
        }

        return false;
    }
}
