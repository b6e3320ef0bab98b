/*
 * Synchronous chat operations: create a chat from member ids, post a message, fetch one chat or
 * list a user's chats.
 */
using Microsoft.Graph.Models;
using MelveVia.Migrate.Migration.Core.Enums;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

public interface IChatsService
{
    Chat CreateChat(TeamsPrivateChatType type, string topic, List<string> conversationMemberIds);

    ChatMessage CreateChatMessage(string chatId, string message, BodyType bodyType);

    Chat GetChat(string chatId);

    /// <summary>
    /// When omitted, top defaults to 50.
    /// </summary>
    List<ChatMessage> GetLatestChatMessages(String chatId, int top = 50);

    List<Chat> ListChats(string userId);
}
