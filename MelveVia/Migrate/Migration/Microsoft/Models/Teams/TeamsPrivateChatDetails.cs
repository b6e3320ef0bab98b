using MelveVia.Migrate.Migration.Core.Enums;
using Microsoft.Graph.Models;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Microsoft.Models.Teams
{
    /// <summary>
    /// Plain holder for one chat's identity, type, creation time and members. Nothing here enforces
    /// that ChatName is unique.
    /// </summary>
    public class TeamsPrivateChatDetails
    {
        /// <summary>
        /// Fallback chat name used when no name can be generated for a chat.
        /// </summary>
        public const string DEFAULT_CHAT_NAME = "Unknown Conversation";

        /// <summary>
        /// Teams chat id.
        /// </summary>
        public string ChatId { get; set; }

        /// <summary>
        /// Generated unique name of the chat.
        /// </summary>
        public string ChatName { get; set; }

        /// <summary>
        /// Teams chat type.
        /// </summary>
        public TeamsPrivateChatType ChatType { get; set; }

        /// <summary>
        /// Teams chat creation date.
        /// </summary>
        public DateTimeOffset? ChatCreationDate { get; set; }

        /// <summary>
        /// Participants of the chat.
        /// </summary>
        public List<ConversationMember> Participants { get; set; }
    }
}
