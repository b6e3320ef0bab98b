/*
 * Holds one private Teams chat's details as returned by IGraphServiceReader.GetPrivateChatDetails:
 * its id, name, type, creation date and its participants as Graph conversation members.
 */
namespace MelveVia.Migrate.Migration.SharePoint.Common.Models
{
    using System;
    using System.Collections.Generic;
    using MelveVia.Migrate.Migration.Core.Enums;
    using Graph = global::Microsoft.Graph.Models;

    public class TeamsPrivateChatDetails
    {
        public const string DefaultChatName = "Unknown Conversation";

        public string ChatId { get; set; }

        public string ChatName { get; set; }

        public TeamsPrivateChatType ChatType { get; set; }

        public DateTimeOffset? ChatCreationDate { get; set; }

        public List<Graph.ConversationMember> Participants { get; set; }
    }
}
