/*
 * Wraps Microsoft Graph chat endpoints as blocking calls: chats and chat messages are created
 * through the Delegated client, and chats and messages are read through the Application client.
 * Each request runs through TaskHelper.ExecuteSyncTask and attaches a retry handler option,
 * passing 10. Read methods take the first page and then let a PageIterator follow further pages
 * into a local list. Failures are handled differently per method: message creation returns null,
 * message reading returns what it had collected, chat listing logs and rethrows, and chat creation
 * and lookup let exceptions pass through.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Service;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using MoreLinq;
using NLog;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace MelveVia.Migrate.Migration.Microsoft.Service
{
    sealed class ChatService : GraphBaseService, IChatsService
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(ChatService));

        /// <summary>
        /// Holds no state of its own; both dependencies go to the base class, which exposes
        /// GraphService.
        /// </summary>
        public ChatService(IGraphConfigurationResolver graphConfigurationResolver, GraphService graphService)
            : base(graphConfigurationResolver, graphService)
        {
        }

        /// <summary>
        /// Creates a Microsoft Teams chat.
        /// </summary>
        /// <param name="topic">if the chat is of type TeamsPrivateChatType.Group. else null</param>
        /// <param name="members">IDs of the members</param>
        public Chat? CreateChat(TeamsPrivateChatType chatType, string topic, List<string> members)
        {
            ThrowIf.Argument.IsNull(chatType, nameof(chatType));
            ThrowIf.Argument.IsNull(members, nameof(members));

            // define chat
            var chat = new Chat
            {
                ChatType = (ChatType)chatType,
                Members = new List<ConversationMember>()
            };

            // A topic is applied only to Group chats and only when non-empty; for other chat types
            // it is ignored.
            if (chatType == TeamsPrivateChatType.Group && !string.IsNullOrEmpty(topic))
            {
                chat.Topic = topic;
            }

            foreach (var member in members)
            {
                var memberUri = $"https://graph.microsoft.com/v1.0/users/{member}";
                chat.Members.Add(new AadUserConversationMember
                {
                    Roles = new List<string> { "owner" },
                    AdditionalData = new Dictionary<string, object>
                                        {
                                            {"user@odata.bind", memberUri }
                                        }
                });
            }
            // There is no try block here, so a Graph failure reaches the caller as an exception
            // rather than as null.
            return TaskHelper.ExecuteSyncTask(() => GraphService.Delegated.Chats.PostAsync(chat, config =>
            {
                config.Options = [GraphService.RetryHandlerOption(nameof(GraphService.Application.Chats), 10)];
            }));
        }

        public ChatMessage? CreateChatMessage(string chatId, string message, BodyType bodyType)
        {
            try
            {
                // The checks sit inside the try, so an invalid argument is logged and turned into
                // a null result instead of being thrown.
                ThrowIf.Argument.IsNull(chatId, nameof(chatId));
                ThrowIf.Argument.IsEmpty(message, nameof(message));

                var chatMessage = new ChatMessage
                {
                    Body = new ItemBody
                    {
                        Content = message,
                        ContentType = bodyType
                    }
                };

                // The message is posted to the chat addressed by chatId, blocking until Graph
                // answers.
                return TaskHelper.ExecuteSyncTask(() => GraphService.Delegated.Chats[chatId].Messages.PostAsync(chatMessage, config =>
                {
                    config.Options = [GraphService.RetryHandlerOption(nameof(GraphService.Delegated.Chats), 10)];
                }));
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Error creating chatmessage:\nMessage:{message}\nBodyType:{bodyType}\n");
                // Null signals failure to the caller; the cause is only in the log.
                return null;
            }
        }

        public Chat? GetChat(string chatId)
        {
            // Like CreateChat, this has no try block, so lookup errors propagate.
            return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Chats[chatId].GetAsync(config =>
            {
                config.Options = [GraphService.RetryHandlerOption(nameof(GraphService.Application.Chats) + chatId, 10)];
            }));
        }

        /// <summary>
        /// top serves both as the page size requested and as the overall cap; with top = 50, one
        /// page of up to 50 arrives and the callback stops at the 50th item.
        /// </summary>
        public List<ChatMessage> GetLatestChatMessages(string chatId, int top = 50)
        {
            // This check is outside the try, so an empty chatId throws, while Graph errors below
            // are only logged.
            ThrowIf.Argument.IsEmpty(chatId, nameof(chatId));
            var chatMessages = new List<ChatMessage>();
            try
            {
                var response = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Chats[chatId].Messages.GetAsync(config =>
                {
                    config.Options = [GraphService.RetryHandlerOption(nameof(GraphService.Delegated.Chats) + chatId, 10)];
                    config.QueryParameters.Top = top;
                }));
                // The first response seeds the page iterator, which follows next links only until
                // "top" messages are read, so no more than "top" messages are returned.
                var iterator = PageIterator<ChatMessage, ChatMessageCollectionResponse>.CreatePageIterator(GraphService.Application, response!, chat =>
                {
                    chatMessages.Add(chat);
                    // Returning true keeps the iterator going; returning false stops after the
                    // current item.
                    return chatMessages.Count < top;
                });
                // Blocks until the callback returns false or the pages run out.
                TaskHelper.ExecuteSyncTask(() => iterator.IterateAsync());
            }
            catch (System.Exception ex)
            {
                // Messages gathered before the failure stay in the list that is returned.
                _logger.Error(ex, $"Error getting the {top} leatest messages for chat with Id {chatId}");
            }

            return chatMessages;
        }

        /// <summary>
        /// Collects every chat of the given user across all pages, with no cap.
        /// </summary>
        public List<Chat> ListChats(string userPrincipalName)
        {
            List<Chat> chats = new();
            try
            {
                var chatsResponse = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Users[userPrincipalName].Chats.GetAsync(config =>
                {
                    config.Options = [GraphService.RetryHandlerOption(nameof(GraphService.Delegated.Chats) + userPrincipalName, 10)];
                }));
                var iterator = PageIterator<Chat, ChatCollectionResponse>.CreatePageIterator(GraphService.Application, chatsResponse!, chat =>
                {
                    chats.Add(chat);
                    // Always continuing means the iterator reads until Graph gives no next link.
                    return true;
                });
                TaskHelper.ExecuteSyncTask(() => iterator.IterateAsync());
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Error getting chats for user {userPrincipalName}");
                // A bare throw rethrows the caught exception with its original stack trace.
                throw;
            }

            // Unlike messages, a failure is logged and passed on to the caller rather than
            // yielding a partial list.
            return chats;
        }
    }
}
