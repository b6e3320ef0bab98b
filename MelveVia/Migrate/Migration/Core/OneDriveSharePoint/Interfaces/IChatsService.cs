/*
 * Declares the Microsoft Graph chat calls: read a chat or its latest messages (50 unless the
 * caller asks otherwise), list a user's chats, create a chat with given members, and post a
 * message.
 */
using System.Collections.Generic;

using MelveVia.Migrate.Migration.Core.Enums;

using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IChatsService
    {
        List<ChatMessage> GetLatestChatMessages(string chatId, int top = 50);

        Chat GetChat(string chatId);

        Chat CreateChat(TeamsPrivateChatType type, string topic, List<string> conversationMemberIds);

        List<Chat> ListChats(string userId);

        ChatMessage CreateChatMessage(string chatId, string message, BodyType bodyType);
    }
}
