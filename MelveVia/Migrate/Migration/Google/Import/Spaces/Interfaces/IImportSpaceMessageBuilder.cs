/*
 * Declares the conversions from internal migration objects (spaces, Teams channels and messages,
 * members, reactions) into Google Chat API objects and into message text. Only signatures are
 * given, so how each result is built belongs to the implementing class.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using Google.Apis.HangoutsChat.v1.Data;
using InternalChatMessage = MelveVia.Migrate.Migration.Core.InternalObjects.InternalChatMessage;

namespace MelveVia.Migrate.Migration.Google.Import.Spaces.Interfaces;

/// <summary>
/// Interface for building Google Chat API objects from internal Teams migration objects
/// </summary>
public interface IImportSpaceMessageBuilder
{
    /// <summary>
    /// Takes the space's first message alongside the space itself. The overload below also accepts
    /// an explicit display name.
    /// </summary>
    Space BuildSpace(InternalSpace internalSpace, bool importMode, InternalSpaceMessage firstInternalSpaceMessage);

    Space BuildSpace(InternalSpace internalSpace, string displayName, bool importMode, InternalSpaceMessage firstInternalSpaceMessage);

    /// <summary>
    /// Builds the space from a Teams channel instead of an InternalSpace. importMode is true unless
    /// the caller passes false.
    /// </summary>
    Space BuildSpaceFromTeamChannel(string userId, Core.OneDriveSharePoint.ChannelModel channel, bool importMode = true);

    (Message Message, bool IncludesTruncatedText, string RemainderText) BuildSpaceMessageFromTeamsMessage(InternalChatMessage internalChatMessage, List<InternalDocumentRecord> documentRecords,
        IDictionary<string, string> cachedUsersEmailAndId, bool isBot, bool canCreateDrive, string threadId = null);

    /// <summary>
    /// Takes one member's email, the map of destination emails to ids and a manager flag.
    /// </summary>
    Membership BuildSpaceMembershipFromTeamsMember(
        Configuration configuration,
        Dictionary<string, string> destinationEmailsAndIds,
        string userEmail,
        bool isManager);

    /// <summary>
    /// The cache of user emails and ids may be null.
    /// </summary>
    Reaction BuildMessageReaction(Configuration configuration, Core.InternalObjects.ChannelMessage.Reaction reaction, IDictionary<string, string>? cachedUsersEmailAndId);

    string BuildSpaceMessageIdentifier(string messageId);

    string BuildSpaceDisplayName(string userId, string channelName);

    /// <summary>
    /// The isBot flag marks bot-sent messages, as it does in IncludeOriginalSenderInText.
    /// </summary>
    string BuildMessageText(InternalSpaceMessage message, bool isBot);

    /// <summary>
    /// The anonymous flag may be null, and the file link defaults to null.
    /// </summary>
    string IncludeOriginalSenderInText(bool? messageIsAnonymous, bool isBotMessage, string text, string senderEmail, bool hadAttachment, bool externalAttachment, bool canCreateDrive,
        string fileLink = null);

    /// <summary>
    /// Takes the message text and a destination id and returns the new text.
    /// </summary>
    string AppendAttachments(string spaceMessage, string destinationId);
}
