/*
 * Declares a contract for building Google Chat API data objects (Space, Membership, Message,
 * Reaction) from internal migration records and channel or chat-message inputs, plus helpers that
 * produce and parse message identifier and display-name strings.
 */
using System.Collections.Generic;
using Google.Apis.HangoutsChat.v1.Data;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;

namespace MelveVia.Migrate.Migration.Google.Import.Spaces
{
    public interface IImportSpaceMessageBuilder
    {
        Space BuildSpace(InternalSpace internalSpace, bool importMode);

        /// <summary>
        /// Callers that omit addBot get true; the destination email-to-id map is passed in, not
        /// fetched here.
        /// </summary>
        List<Membership> BuildSpaceMemberships(Configuration configuration, List<InternalSpaceMember> internalMembers, Dictionary<string, string> destinationEmailsAndIds, bool addBot = true);

        /// <summary>
        /// Takes a whole list of internal messages but returns one Message.
        /// </summary>
        Message BuildMessage(Configuration configuration, List<InternalSpaceMessage> messages, string exportedSpaceId);

        GoogleSpaceRehydrationMessageIdentifier ParseGoogleSpaceRehydrationMessageIdentifier(string value);

        /// <summary>
        /// Unlike BuildSpace, importMode is optional here and defaults to true.
        /// </summary>
        Space BuildSpaceFromTeamChannel(string userId, Channel channel, bool importMode = true);

        /// <summary>
        /// threadId defaults to null when the caller does not give one.
        /// </summary>
        Message BuildSpaceMessageFromTeamsMessage(InternalChatMessage internalChatMessage, List<InternalDocumentRecord> documentRecords, string threadId = null);

        Membership BuildSpaceMembershipFromTeamsMember(Configuration configuration, Dictionary<string, string> destinationEmailsAndIds, string userEmail, bool isManager);

        Reaction BuildMessageReaction(string emoji);

        string BuildSpaceMessageIdentifier(string messageId);

        string BuildSpaceMessageIdentifierWithPrefix(string messageId, string prefix);

        string BuildSpaceDisplayName(string userId, string channelName);
        
        string BuildDirectMessageText(InternalSpace internalSpace, InternalSpaceMessage message);
    }
}
