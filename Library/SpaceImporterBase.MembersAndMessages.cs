using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.HangoutsApi;
using MelveVia.Migrate.Migration.Google.Import.Spaces;
using Google.Apis.HangoutsChat.v1.Data;
using Message = Google.Apis.HangoutsChat.v1.Data.Message;

// Members of the space importers' base: space members, the chat app's membership of a finalized
// space, posting a new message, recording a failed one and preparing an attachment upload.
internal abstract partial class SpaceImporterBase
{
    private const string AppMemberName = "users/app";

    /// <summary>
    /// Adds the space's members to the destination space. Each member's address goes through the
    /// domain replacement and must be an active destination user (a group must be a cached
    /// group); managers stay managers. A member already in the space counts as added. Returns the
    /// destination addresses of the members the space has.
    /// </summary>
    protected HashSet<string> PopulateMemberShips(List<InternalSpaceMember> members, string spaceName, bool isFinalized,
        IGoogleHangoutsServiceWrapper service)
    {
        var added = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (members == null || string.IsNullOrEmpty(spaceName) || service == null)
        {
            return added;
        }

        foreach (var member in members.Where(m => !string.IsNullOrEmpty(m?.Email)))
        {
            var email = member.Email;
            DomainReplacer.ReplaceDomainAddreses(ref email, DomainReplacementType.CurrentUsers, Configuration);

            Membership membership;
            if (member.IsGroup)
            {
                if (CachedGroupIds == null || !CachedGroupIds.TryGetValue(email, out var groupId))
                {
                    Logger.Warn("Space group {Email} is not found in the destination. Skipping.", email);
                    continue;
                }

                membership = new Membership { GroupMember = new Group { Name = $"groups/{groupId}" } };
            }
            else
            {
                if (!UserEmailIds.TryGetValue(email, out var userId))
                {
                    Logger.Warn("Space member {Email} is not found in the destination. Skipping.", email);
                    continue;
                }

                membership = new Membership
                {
                    Member = new User { Name = $"users/{userId}", Type = "HUMAN" },
                    Role = string.Equals(member.Role, "ROLE_MANAGER", StringComparison.OrdinalIgnoreCase) ? "ROLE_MANAGER" : "ROLE_MEMBER"
                };
            }

            try
            {
                service.AddSpaceMember(spaceName, membership);
                added.Add(email);
            }
            catch (Exception ex) when (ex.Message.IndexOf("already exists", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                added.Add(email);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Unable to add {Email} to space {SpaceName} (finalized: {IsFinalized})", email, spaceName, isFinalized);
            }
        }

        return added;
    }

    /// <summary>
    /// Whether the chat app can post in the space. A space still in import mode takes messages
    /// from the app without membership, and a user's own service needs none. In a finalized space
    /// the app must be a member: it is added when missing. False when that fails.
    /// </summary>
    protected bool AddBotToFinalizedSpace(string spaceName, bool isFinalized, IGoogleHangoutsServiceWrapper service)
    {
        if (!isFinalized || service == null || !service.IsBot)
        {
            return true;
        }

        try
        {
            var bots = service.GetSpaceMembers(spaceName, "member.type = \"BOT\"");
            if (bots != null && bots.Count > 0)
            {
                return true;
            }

            service.AddSpaceMember(spaceName, new Membership { Member = new User { Name = AppMemberName, Type = "BOT" } });
            return true;
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "The chat app could not be added to finalized space {SpaceName}", spaceName);
            return false;
        }
    }

    /// <summary>
    /// Posts a message that is not in the destination space yet, as its sender when the sender
    /// has a service and otherwise as the chat app. Replies go to the destination thread of their
    /// source thread. A message that cannot be posted is recorded as failed.
    /// </summary>
    protected void ImportNewSpaceMessage(InternalSpaceMessage internalSpaceMessage, string spaceName, string messageIdentifier,
        GoogleDriveFileImporter fileImporter = null, bool isTeamDrive = false)
    {
        try
        {
            var service = GetSenderService(internalSpaceMessage);
            if (service == null)
            {
                // GetSenderService has recorded the unknown sender.
                return;
            }

            // The text without a sender note: ImportMessage adds the one note the message gets.
            var message = new Message
            {
                Text = MessageBuilder.BuildMessageText(internalSpaceMessage, false),
                CreateTimeRaw = DateTimeUtility.ConvertDateTimeOffsetToTimestamp(internalSpaceMessage.CreatedDateTime ?? DateTimeUtility.EpochTime)
            };

            var isReply = internalSpaceMessage.IsThreadReply && !string.IsNullOrEmpty(internalSpaceMessage.ThreadId);
            if (isReply && MessageThreadIdMap.TryGetValue(internalSpaceMessage.ThreadId, out var destinationThread))
            {
                message.Thread = new Google.Apis.HangoutsChat.v1.Data.Thread { Name = destinationThread };
            }
            else
            {
                isReply = false;
            }

            ImportMessage(internalSpaceMessage, spaceName, message, service, isTeamDrive, fileImporter);
            var created = service.CreateSpaceMessageWithMetadata(message, spaceName, messageIdentifier, isReply);

            if (created?.Thread?.Name != null && !string.IsNullOrEmpty(internalSpaceMessage.ThreadId)
                && !MessageThreadIdMap.ContainsKey(internalSpaceMessage.ThreadId))
            {
                MessageThreadIdMap.Add(internalSpaceMessage.ThreadId, created.Thread.Name);
            }

            ItemResult.SaveChatMessageImportResult(Configuration, UserStatistics,
                GoogleSpacesHelper.BuildRecordId(internalSpaceMessage.Id, ImportName), ImportName, "Created", null, ItemResult.RESULT_SUCCESS);
            RecordQuotedMessage(internalSpaceMessage, created);
            AddReactions(internalSpaceMessage, messageIdentifier, created);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Unable to import message {MessageId} to space {SpaceName}", internalSpaceMessage.Id, spaceName);
            SpaceMessageFailed(internalSpaceMessage, spaceName, messageIdentifier);
        }
    }

    /// <summary>
    /// Records a message that is not in the destination space as failed, with its attachments.
    /// </summary>
    protected void SpaceMessageFailed(InternalSpaceMessage internalSpaceMessage, string spaceName, string messageIdentifier)
    {
        Logger.Warn("Message {MessageIdentifier} was not imported to space {SpaceName}", messageIdentifier, spaceName);
        ItemResult.SaveChatMessageImportResult(Configuration, UserStatistics,
            GoogleSpacesHelper.BuildRecordId(internalSpaceMessage.Id, ImportName), ImportName,
            $"Message was not imported to space {spaceName}", null, ItemResult.RESULT_FAILURE);

        foreach (var attachment in internalSpaceMessage.Attachments ?? Enumerable.Empty<InternalSpaceMessageAttachment>())
        {
            ItemResult.SaveOtherImportResult(Configuration, UserStatistics,
                GoogleSpacesHelper.BuildRecordId(attachment.Name, ImportName), ImportName,
                "Message Attachment not imported with its message", null, ItemResult.RESULT_FAILURE);
        }
    }

    /// <summary>
    /// Downloads an attachment of a message and hands it to the importer's upload, which either
    /// uploads it to the space (an attachment data reference) or stores it in Drive (an uploaded
    /// document). Null when the attachment cannot be read.
    /// </summary>
    private UploadState PrepareAttachmentUpload(InternalSpaceMessageAttachment attachment, string spaceName,
        GoogleDriveFileImporter fileImporter, string chatOwner, string messageId, IGoogleHangoutsServiceWrapper chatService)
    {
        using Stream stream = GetMessageAttachmentStream(attachment, spaceName);
        if (stream == null)
        {
            Logger.Warn("Attachment {AttachmentName} of message {MessageId} could not be read", attachment.Name, messageId);
            return null;
        }

        return UploadAttachment(attachment, spaceName, stream, fileImporter, chatOwner, chatService);
    }
}
