/*
 * Records one Teams private chat: its id, name, type, creation time and participants.
 */
using System.Collections.Generic;

using MelveVia.Migrate.Migration.Core.Enums;

using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public class TeamsPrivateChatDetails
    {
        /// <summary>
        /// A public const is copied into callers at compile time, so changing this text needs
        /// dependent assemblies rebuilt.
        /// </summary>
        public const string DEFAULT_CHAT_NAME = "Unknown Conversation";

        /// <summary>
        /// Nullable, so a chat without a creation time stays distinct from any real date.
        /// </summary>
        private System.DateTimeOffset? _chatCreationDate;
        private string _chatId;
        private string _chatName;
        private TeamsPrivateChatType _chatType;
        private List<ConversationMember> _participants;

        public string ChatId { get => _chatId; set => _chatId = value; }
        public string ChatName { get => _chatName; set => _chatName = value; }
        public TeamsPrivateChatType ChatType { get => _chatType; set => _chatType = value; }
        public System.DateTimeOffset? ChatCreationDate { get => _chatCreationDate; set => _chatCreationDate = value; }
        public List<ConversationMember> Participants { get => _participants; set => _participants = value; }
    }
}
