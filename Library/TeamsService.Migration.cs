/*
 * Moves chat and channel content into Teams through the Microsoft Graph application client,
 * running each async Graph request to completion with TaskHelper.ExecuteSyncTask and attaching a
 * retry handler option labelled with the method name and target id. Chat reads expand members so
 * that a single response gives both the participants and the fallback chat name. Message posts go
 * either to the channel or under a parent message. Member additions are grouped into $batch
 * requests, and each batch step is mapped back to its user so that failures are reported per user.
 * Body images are downloaded and rewritten to temporary hosted-content ids before a message is
 * posted.
 */
using System.Net;
using System.Text.RegularExpressions;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Models.Teams;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using Constants = MelveVia.Migrate.Migration.Microsoft.Constants;
using HostedContent = MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.HostedContent;

internal sealed partial class TeamsService
{
    /// <summary>
    /// Image sources in a message body that point at the message's hosted contents on Graph.
    /// </summary>
    private static readonly Regex HostedContentSource = new Regex(
        "src=\"(?<url>https://[^\"]+/hostedContents/[^\"/]+/\\$value)\"", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Reads a chat of the user with its members. The name is the chat's topic, else its members'
    /// names joined, else TeamsPrivateChatDetails.DEFAULT_CHAT_NAME.
    /// </summary>
    public TeamsPrivateChatDetails GetPrivateChatDetails(string userId, string chatId)
    {
        // Empty ids are rejected before any request is built.
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        ThrowIf.Argument.IsEmpty(chatId, nameof(chatId));

        var chat = TaskHelper.ExecuteSyncTask(async () => await GraphService.Application.Users[userId].Chats[chatId].GetAsync(requestConfiguration =>
        {
            // Expanding members avoids a second request: Participants and the name fallback both
            // come from this response.
            requestConfiguration.QueryParameters.Expand = ["members"];
            requestConfiguration.Options = new List<IRequestOption>
            {
                GraphService.RetryHandlerOption($"{nameof(GetPrivateChatDetails)}: {chatId}", 10, null, [HttpStatusCode.NotFound])
            };
        }));

        // A null chat returns null, so callers must handle a missing chat.
        if (chat == null)
        {
            return null;
        }

        var members = chat.Members?.ToList() ?? new List<ConversationMember>();
        // Blank display names are dropped so the joined text has no empty gaps, e.g. members
        // "Ann", null and "Bo" give "Ann, Bo".
        var memberNames = string.Join(", ", members.Select(m => m.DisplayName).Where(n => !string.IsNullOrWhiteSpace(n)));
        // A whitespace-only topic counts as no topic, so the chat is named after its members; with
        // no named members it gets the default name.
        var chatName = !string.IsNullOrWhiteSpace(chat.Topic) ? chat.Topic
            : !string.IsNullOrEmpty(memberNames) ? memberNames
            : TeamsPrivateChatDetails.DEFAULT_CHAT_NAME;

        // A chat type outside the three mapped values, including a null one, becomes Unknown.
        return new TeamsPrivateChatDetails
        {
            ChatId = chat.Id,
            ChatName = chatName,
            ChatType = chat.ChatType switch
            {
                ChatType.OneOnOne => TeamsPrivateChatType.OneOnOne,
                ChatType.Group => TeamsPrivateChatType.Group,
                ChatType.Meeting => TeamsPrivateChatType.Meeting,
                _ => TeamsPrivateChatType.Unknown
            },
            ChatCreationDate = chat.CreatedDateTime,
            Participants = members
        };
    }

    /// <summary>
    /// Posts an imported message into a channel of a team in migration mode (application client);
    /// a reply goes under the message its ReplyToId names.
    /// </summary>
    public ChatMessage CreateChannelMessageInMigrationMode(Guid groupId, string channelId, ChatMessage channelMessage, bool isReply = false)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));
        ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));
        ThrowIf.Argument.IsNull(channelMessage, nameof(channelMessage));

        // The messages request builder is built once and used by both the reply post and the
        // top-level post.
        var messages = GraphService.Application.Teams[groupId.ToString()].Channels[channelId].Messages;
        return TaskHelper.ExecuteSyncTask(async () =>
        {
            // The local function gives both posts the same retry option.
            void Configure(RequestConfiguration<DefaultQueryParameters> requestConfiguration)
            {
                requestConfiguration.Options = new List<IRequestOption>
                {
                    GraphService.RetryHandlerOption($"{nameof(CreateChannelMessageInMigrationMode)}: {channelId}")
                };
            }

            // A message is posted as a reply only when isReply is set and ReplyToId is not empty;
            // isReply with an empty ReplyToId posts it as a top-level message.
            if (isReply && !string.IsNullOrEmpty(channelMessage.ReplyToId))
            {
                return await messages[channelMessage.ReplyToId].Replies.PostAsync(channelMessage, Configure);
            }

            return await messages.PostAsync(channelMessage, Configure);
        });
    }

    /// <summary>
    /// Adds the users (by id, with their roles) to a channel in $batch requests of 20. The answer
    /// holds the users that could not be added, with why; empty when all were.
    /// </summary>
    public Dictionary<string, Exception> AddChannelConversationMembersBatch(Guid groupId, string channelId,
        Dictionary<string, IList<string>> conversationMembers)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));
        ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));

        var failures = new Dictionary<string, Exception>();
        // With no members to add, no request is sent and the empty failure map is returned.
        if (conversationMembers == null || conversationMembers.Count == 0)
        {
            return failures;
        }

        // Members are sent 20 per $batch request, one chunk after another, e.g. 45 members give
        // batches of 20, 20 and 5.
        foreach (var chunk in conversationMembers.Chunk(20))
        {
            TaskHelper.ExecuteSyncTask(async () =>
            {
                // Maps each batch step id to its user id, so that the response statuses can be
                // traced back to users.
                var stepToUser = new Dictionary<string, string>();
                var batch = new BatchRequestContentCollection(GraphService.Application);
                foreach (var member in chunk)
                {
                    // The user is bound through the odata bind entry built from the user id; null
                    // roles become an empty role list.
                    var body = new AadUserConversationMember
                    {
                        OdataType = Constants.MICROSOFT_GRAPH_AAD_USER_CONVERSATION_MEMBER,
                        Roles = member.Value?.ToList() ?? new List<string>(),
                        AdditionalData = new Dictionary<string, object>
                        {
                            { Constants.USERS_ODATA_BIND, string.Format(Constants.USERS_V1, member.Key) }
                        }
                    };
                    var request = GraphService.Application.Teams[groupId.ToString()].Channels[channelId].Members.ToPostRequestInformation(body);
                    // The key is the step id returned for the added request.
                    stepToUser[await batch.AddBatchRequestStepAsync(request)] = member.Key;
                }

                var responses = await GraphService.Application.Batch.PostAsync(batch);
                var statusCodes = await responses.GetResponsesStatusCodesAsync();
                foreach (var step in stepToUser)
                {
                    // A step with no status in the response, or with a status of 300 or more,
                    // counts as a failure; a missing status is reported as 0.
                    if (!statusCodes.TryGetValue(step.Key, out var status) || (int)status >= 300)
                    {
                        failures[step.Value] = new MelveVia.Migrate.Migration.Microsoft.Exceptions.MicrosoftTeamException(ConfigurationResolver.Direction,
                            $"Adding member '{step.Value}' to channel '{channelId}' returned {(int)status}");
                    }
                }
            });
        }

        // Holds the failures from every chunk; an exception from a batch post is not caught here,
        // so it leaves the method and later chunks are not sent.
        return failures;
    }

    /// <summary>
    /// Downloads the images a message body shows from its Graph hosted contents into the list, each
    /// under a temporary id, and points the body's image sources at that id
    /// ("../hostedContents/1/$value"), the form a migrated message is posted with. An image that
    /// cannot be read keeps its source.
    /// </summary>
    public void ConvertMessageHostedContent(ItemBody channelMessage, List<HostedContent> hostedContent)
    {
        // A null body, empty content or null list leaves the message unchanged.
        if (string.IsNullOrEmpty(channelMessage?.Content) || hostedContent == null)
        {
            return;
        }

        // Regex.Replace calls the evaluator for each matching source in turn, so the images are
        // downloaded one at a time, synchronously.
        channelMessage.Content = HostedContentSource.Replace(channelMessage.Content, match =>
        {
            try
            {
                // The URL comes from an HTML attribute, so entities such as &amp; are decoded
                // before the request is made.
                var request = new RequestInformation { HttpMethod = Method.GET, URI = new Uri(WebUtility.HtmlDecode(match.Groups["url"].Value)) };
                byte[] bytes = TaskHelper.ExecuteSyncTask(async () =>
                {
                    await using var stream = await GraphService.Application.RequestAdapter.SendPrimitiveAsync<Stream>(request);
                    using var buffer = new MemoryStream();
                    // A null stream yields an empty byte array, which is still added as content.
                    if (stream != null) await stream.CopyToAsync(buffer);
                    return buffer.ToArray();
                });

                // The id is the next number after the current list size, e.g. a list that already
                // holds 2 entries gives "3".
                var temporaryId = (hostedContent.Count + 1).ToString();
                // The content type is set to image/png whatever the downloaded bytes are.
                hostedContent.Add(new HostedContent
                {
                    ContentBytes = bytes,
                    ContentType = "image/png",
                    AdditionalData = new Dictionary<string, object> { { "@microsoft.graph.temporaryId", temporaryId } }
                });
                return $"src=\"../hostedContents/{temporaryId}/$value\"";
            }
            catch (Exception ex)
            {
                // Nothing is added for a failed image and its original src text is put back, so
                // the body stays as it was for that image.
                Logger.Warn(ex, "Hosted content could not be read; the image keeps its source");
                return match.Value;
            }
        });
    }
}
