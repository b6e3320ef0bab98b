/*
 * Wraps Microsoft Graph calls on teams, channels, members, tabs and messages behind blocking
 * methods used for migration. Most Graph calls are built on GraphService.Application, with
 * GraphService.Delegated used only to post channel messages. Most attach a retry option named
 * after the calling method and block through TaskHelper.ExecuteSyncTask. List reads use
 * PageIterator to gather every page, while message reads are lazy iterators that follow
 * OdataNextLink one page at a time and map each ChatMessage to the internal Message model. Team
 * and channel creation read the raw Location header, and channel creation can poll an async
 * operation until it yields the new channel id.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Service;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.Chats.GetAllMessages;
using Microsoft.Kiota.Abstractions;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Message = MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Message;
using Team = Microsoft.Graph.Models.Team;
using Channel = Microsoft.Graph.Models.Channel;

internal sealed partial class TeamsService : GraphBaseService, ITeamsService
{
    /// <summary>
    /// The logger
    /// </summary>
    private static readonly Logger Logger = LogManager.GetLogger(nameof(TeamsService));

    /// <summary>
    /// All state comes from the base class: ConfigurationResolver supplies settings such as the
    /// page size, and GraphService supplies the Application and Delegated clients, the Direction
    /// and RetryHandlerOption.
    /// </summary>
    public TeamsService(IGraphConfigurationResolver configurationResolver, GraphService graphService) : base(configurationResolver, graphService)
    {
    }

    /// <summary>
    /// Gets the team.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <param name="ignoreStatus">A list of ignore status codes, method will skip these codes and log a warning instead.</param>
    /// <returns>Team</returns>
    public Team GetTeam(Guid groupId, List<HttpStatusCode> ignoreStatus = null)
    {
        // An empty Guid is rejected before any request is built, so an all-zero id never reaches
        // the Teams path.
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        // The lambda runs the async Graph GET and ExecuteSyncTask blocks until it finishes, so the
        // caller gets the Team object directly.
        return TaskHelper.ExecuteSyncTask(async () =>
            await GraphService.Application.Teams[groupId.ToString()].GetAsync((requestConfiguration) =>
            {
                // The ConsistencyLevel: eventual header is added to this request, as it is on
                // several other reads in this class.
                requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                // Setting Options replaces the whole option list for this request, so the retry
                // option is the only request option used. The caller's ignoreStatus list is passed
                // as the fourth argument, and 10 is the second.
                requestConfiguration.Options = new List<IRequestOption>
                {
                    GraphService.RetryHandlerOption(nameof(GetTeam), 10, null, ignoreStatus)
                };
            }));
    }

    /// <summary>
    /// Returns the DriveItem for the channel's files folder, that is, the document library folder
    /// that backs the channel, as Graph reports it.
    /// </summary>
    public DriveItem GetChannelFileSystemInfo(Guid groupId, string channelId)
    {
        // Both the team Guid and the channel id string must be non-empty, because each becomes a
        // path segment of the URL.
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));
        ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));
        // Like GetTeam this is a single blocking GET. No paging is needed, because the folder is
        // one resource.
        return TaskHelper.ExecuteSyncTask(async () =>
            await GraphService.Application.Teams[groupId.ToString()].Channels[channelId].FilesFolder.GetAsync((requestConfiguration) =>
            {
                // BadGateway is handed to the retry option as the only listed status code, in the
                // same argument slot that GetTeam uses for its ignoreStatus list.
                requestConfiguration.Options = new List<IRequestOption>()
                {
                    GraphService.RetryHandlerOption(nameof(GetChannelFileSystemInfo), 10, null, new List<HttpStatusCode>() { HttpStatusCode.BadGateway })
                };
            }));
    }

    /// <summary>
    /// Retrieves all channels of a group and includes the primary channel
    /// </summary>
    /// <param name="groupId">The Group to retrieve the channels for</param>
    /// <returns>List of ChannelModels from provided group</returns>
    public List<ChannelModel> GetChannels(Guid groupId)
    {
        // The Guid check comes first, so GetPrimaryChannel below never runs with an empty id.
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));
        // The PageIterator callback appends to this list, so it holds the channels of every page
        // once IterateAsync returns.
        List<ChannelModel> channelsResult = new();

        // Get the primary channel
        var primaryChannel = GetPrimaryChannel(groupId);

        // Only the first page is fetched here. Later pages are requested by the PageIterator,
        // which follows the next link of each response.
        var channelPage = TaskHelper.ExecuteSyncTask(async () =>
            await GraphService.Application.Teams[groupId.ToString()].Channels.GetAsync((requestConfiguration) =>
            {
                // The channel list request also sends ConsistencyLevel: eventual.
                requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                // This read passes only the method name to the retry option, with no extra status
                // codes.
                requestConfiguration.Options = new List<IRequestOption>()
                {
                    GraphService.RetryHandlerOption(nameof(GetChannels))
                };
            }));

        // The callback turns each Graph Channel into a ChannelModel. It passes the primary channel
        // fetched earlier so that BuildChannel can compare the two. Returning true tells the
        // iterator to keep going.
        PageIterator<Microsoft.Graph.Models.Channel, ChannelCollectionResponse> channelIterator = PageIterator<Microsoft.Graph.Models.Channel, ChannelCollectionResponse>
            .CreatePageIterator(GraphService.Application, channelPage, channel =>
            {
                // If the first page is empty, no callback runs and an empty list is returned.
                channelsResult.Add(O365GroupHelper.BuildChannel(channel, primaryChannel));
                return true;
            });

        // IterateAsync walks the remaining pages, and this call blocks until all of them are
        // consumed.
        TaskHelper.ExecuteSyncTask(() => channelIterator.IterateAsync());

        // The order follows the order in which Graph returned the pages and the items within each
        // page.
        return channelsResult;
    }

    /// <summary>
    /// Retrieves all members of a channel
    /// </summary>
    /// <param name="groupId">The group the channel belongs to</param>
    /// <param name="channelId">The channel ID for which to retrieve the channel's members</param>
    /// <returns>List of ChannelMemberModel for a given channel</returns>
    public List<ChannelMemberModel> GetChannelMembers(Guid groupId, string channelId)
    {
        // Both identifiers must be non-empty before the members URL is built.
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));
        ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));
        // The iterator callback fills this list across all pages.
        List<ChannelMemberModel> channelMembersResult = new();

        // First page of the channel's direct members endpoint, not the AllMembers endpoint used by
        // GetAllChannelMembers.
        var channelMemberPage = TaskHelper.ExecuteSyncTask(async () =>
            await GraphService.Application.Teams[groupId.ToString()].Channels[channelId].Members.GetAsync((requestConfiguration) =>
            {
                // The retry option carries only the method name here.
                requestConfiguration.Options = new List<IRequestOption>()
                {
                    GraphService.RetryHandlerOption(nameof(GetChannelMembers))
                };
            }));

        // Each ConversationMember is mapped through O365GroupHelper.BuildChannelMember, and the
        // iterator continues to the next page while the callback returns true.
        PageIterator<ConversationMember, ConversationMemberCollectionResponse> usrIterator =
            PageIterator<ConversationMember, ConversationMemberCollectionResponse>
            .CreatePageIterator(GraphService.Application, channelMemberPage, member =>
            {
                var member1 = O365GroupHelper.BuildChannelMember(member);
                channelMembersResult.Add(member1);
                return true;
            });

        // Blocks until every page has been visited, so the returned list is complete or an
        // exception has surfaced.
        TaskHelper.ExecuteSyncTask(() => usrIterator.IterateAsync());

        return channelMembersResult;
    }

    /// <summary>
    /// Lazy iterator: no Graph request is sent until the caller starts enumerating. With replyToId
    /// set, it reads the replies of that message. Otherwise it reads the top-level messages of the
    /// channel. Each item is produced by ConvertChatMessageToMessage, which returns null for a
    /// hidden message, and this method yields that null as it is.
    /// </summary>
    public IEnumerable<Message> GetChannelMessages(Guid teamdId, string channelId, List<HttpStatusCode> ignoreStatus, string replyToId = null)
    {
        // Because this is an iterator method, these argument checks run on the first MoveNext, not
        // when the method is called.
        ThrowIf.Argument.IsEmpty(teamdId, nameof(teamdId));
        ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));

        ChatMessageCollectionResponse messageCollections;

        // Only the top-level branch below passes the caller's ignoreStatus list to the retry
        // option. The replies branch uses the default option.
        if (!string.IsNullOrEmpty(replyToId))
        {
            messageCollections = TaskHelper.ExecuteSyncTask(async () =>
            {
                return await GraphService.Application.Teams[teamdId.ToString()].Channels[channelId].Messages[replyToId].Replies.GetAsync(
                    requestConfiguration =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>()
                        {
                            GraphService.RetryHandlerOption(nameof(GetChannelMessages))
                        };
                        // The page size comes from configuration and goes through
                        // ValidateMaxPageSizeChannels before it is used as $top.
                        requestConfiguration.QueryParameters.Top = O365GroupHelper.ValidateMaxPageSizeChannels(ConfigurationResolver.MicrosoftGraphPageSize);
                        requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                    });
            });
        }
        else
        {
            // Top-level branch: same page size and ConsistencyLevel header, plus ignoreStatus with
            // 10 as the second argument to the retry option.
            messageCollections = TaskHelper.ExecuteSyncTask(async () =>
            {
                return await GraphService.Application.Teams[teamdId.ToString()].Channels[channelId].Messages.GetAsync(
                    requestConfiguration =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>()
                        {
                             GraphService.RetryHandlerOption(nameof(GetChannelMessages), 10, null, ignoreStatus)
                        };
                        // $top is set only on this first request. Later pages are fetched through
                        // the next link URL, which is used as it is.
                        requestConfiguration.QueryParameters.Top =
                            O365GroupHelper.ValidateMaxPageSizeChannels(ConfigurationResolver.MicrosoftGraphPageSize);
                        requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                    });
            });
        }

        // A null response or a null Value ends the loop quietly. This also covers a call whose
        // status code was listed for the retry option and so produced no page.
        while (messageCollections?.Value is not null)
        {
            foreach (ChatMessage msg in messageCollections.Value)
            {
                // Each converted message is handed to the caller before the next page is
                // requested, so only one page is held at a time.
                yield return ConvertChatMessageToMessage(msg);
            }

            // No next link means the last page has been consumed, and the iterator stops.
            if (string.IsNullOrEmpty(messageCollections.OdataNextLink))
            {
                yield break;
            }

            // Chooses the same endpoint family as the first request, so reply paging stays on
            // Replies and top-level paging stays on Messages.
            if (!string.IsNullOrEmpty(replyToId))
            {
                // WithUrl points the builder at the full next-link URL. The messageCollections
                // value read here is the current page, captured before the assignment completes.
                messageCollections = TaskHelper.ExecuteSyncTask(async () => await GraphService.Application.Teams[teamdId.ToString()].Channels[channelId].Messages[replyToId].Replies.WithUrl(messageCollections.OdataNextLink).GetAsync(requestConfiguration =>
                {
                    requestConfiguration.Options = new List<IRequestOption>()
                    {
                          GraphService.RetryHandlerOption(nameof(GetChannelMessages))
                    };
                }));
            }
            else
            {
                // For top-level pages the ignoreStatus list is passed again, so every page request
                // treats those status codes the same way.
                messageCollections = TaskHelper.ExecuteSyncTask(async () =>
                {
                    return await GraphService.Application.Teams[teamdId.ToString()].Channels[channelId].Messages.WithUrl(messageCollections.OdataNextLink).GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>()
                        {
                            GraphService.RetryHandlerOption(nameof(GetChannelMessages), 10, null, ignoreStatus)
                        };
                    });
                });
            }
        }
    }

    /// <summary>
    /// Lazy iterator over the channel's messages delta endpoint. It follows OdataNextLink page by
    /// page and yields converted messages, in the same way as GetChannelMessages.
    /// </summary>
    public IEnumerable<Message> GetChannelMessagesDelta(Guid teamsId, string channelId)
    {
        // Checked on first enumeration, because this is an iterator method.
        ThrowIf.Argument.IsEmpty(teamsId, nameof(teamsId));
        ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));

        // The first request asks the service to exclude deleted messages and system event messages
        // through $filter, and sets $top from the validated configured page size.
        Microsoft.Graph.Teams.Item.Channels.Item.Messages.Delta.DeltaGetResponse messageCollections = TaskHelper.ExecuteSyncTask(async () =>
            await GraphService.Application.Teams[teamsId.ToString()].Channels[channelId].Messages.Delta.GetAsDeltaGetResponseAsync(requestConfiguration =>
            {
                requestConfiguration.Options = new List<IRequestOption>()
                {
                    GraphService.RetryHandlerOption(nameof(GetChannelMessagesDelta))
                };
                // The OData filter keeps messages whose deletedDateTime is null and whose
                // messageType is not systemEventMessage, so deleted messages and system events are
                // filtered on the server.
                requestConfiguration.QueryParameters.Filter = "deletedDateTime eq null and messageType ne 'systemEventMessage'";
                requestConfiguration.QueryParameters.Top = O365GroupHelper.ValidateMaxPageSizeChannels(ConfigurationResolver.MicrosoftGraphPageSize);
            }));

        // Stops when a response or its Value is null.
        while (messageCollections?.Value is not null)
        {
            foreach (ChatMessage msg in messageCollections.Value)
            {
                yield return ConvertChatMessageToMessage(msg);
            }

            // An empty next link ends the enumeration. This method does not read any other link on
            // the delta response.
            if (string.IsNullOrEmpty(messageCollections.OdataNextLink))
            {
                yield break;
            }

            // Later pages use the next-link URL as it is, so the filter and page size from the
            // first request are not set again.
            messageCollections = TaskHelper.ExecuteSyncTask(async () => await GraphService.Application.Teams[teamsId.ToString()].Channels[channelId].Messages.Delta.WithUrl(messageCollections.OdataNextLink).GetAsDeltaGetResponseAsync(requestConfiguration =>
            {
                requestConfiguration.Options = new List<IRequestOption>()
                {
                    GraphService.RetryHandlerOption(nameof(GetChannelMessagesDelta))
                };
            }));
        }
    }

    /// <summary>
    /// Decides whether a Graph message should be mapped. It returns false for null, for any message
    /// with a DeletedDateTime, and for a body that exactly equals the service's placeholder text
    /// for removed content.
    /// </summary>
    internal static bool IsMessageVisible(ChatMessage message)
    {
        if (message is null)
        {
            return false;
        }

        // Any DeletedDateTime value, whatever it is, counts as deleted.
        if (message.DeletedDateTime.HasValue)
        {
            return false;
        }

        // string.Equals is ordinal and case-sensitive. A null body, or null content, is not equal
        // to the placeholder, so such messages still count as visible.
        if (string.Equals(message.Body?.Content, "<p>This content is no longer available. It may have been deleted.</p>"))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Maps a Graph ChatMessage to the internal Message model and returns null when
    /// IsMessageVisible rejects it. Attachments, Mentions and Reactions stay null when the source
    /// collection is null, because of the ?. before Select. HostedContents is always a list.
    /// </summary>
    private Message ConvertChatMessageToMessage(ChatMessage message)
    {
        if (!IsMessageVisible(message))
        {
            return null;
        }

        // Each Graph attachment is copied field by field. A message with an empty Attachments list
        // gives an empty list, not null.
        List<MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Attachment> attachments = message.Attachments?.Select(add => new MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Attachment
        {
            Content = add.Content,
            ContentType = add.ContentType,
            ContentUrl = add.ContentUrl,
            Name = add.Name,
            Id = add.Id,
            ThumbnailUrl = add.ThumbnailUrl
        }).ToList();

        // Each mention gets Mentioned, Application and User objects even when the source has no
        // mentioned application or user. In that case their ids and display names are null.
        List<MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Mention> mentions = message.Mentions?.Select(x =>
            new MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Mention()
            {
                Id = x.Id,
                MentionText = x.MentionText,
                Mentioned = new MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Mentioned()
                {
                    Application = new MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Application() { Id = x.Mentioned?.Application?.Id },
                    User = new MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.User()
                    {
                        Id = x.Mentioned?.User?.Id,
                        DisplayName = x.Mentioned?.User?.DisplayName
                    }
                }
            }).ToList();

        // Reactions copy the type and creation time. The reacting user is read from the nested
        // User.User identity, with nulls passed through.
        List<MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Reaction> reaction = message.Reactions?.Select(x =>
            new MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Reaction()
            {
                ReactionType = x.ReactionType,
                User = new MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.User()
                {
                    DisplayName = x.User?.User?.DisplayName,
                    Id = x.User?.User?.Id
                },
                CreatedDateTime = x.CreatedDateTime
            }).ToList();

        // Created empty and then filled from the message body by ConvertMessageHostedContent, so a
        // message with nothing to extract still gets an empty list.
        List<MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.HostedContent> hostedContents = new();
        ConvertMessageHostedContent(message.Body, hostedContents);

        // From is always created with nested Application and User objects, so consumers can read
        // From.User.Id without null checks, though the values may be null.
        return new Message
        {
            HostedContents = hostedContents,
            Id = message.Id,
            ChatId = message.ChatId,
            CreatedDateTime = message.CreatedDateTime,
            DeletedDateTime = message.DeletedDateTime,
            Etag = message.Etag,
            From = new()
            {
                Application = new()
                {
                    Id = message.From?.Application?.Id
                },
                User = new()
                {
                    Id = message.From?.User?.Id,
                    DisplayName = message.From?.User?.DisplayName
                }
            },
            Importance = message.Importance?.ToString(),
            LastModifiedDateTime = message.LastModifiedDateTime,
            Locale = message.Locale,
            Mentions = mentions,
            MessageType = message.MessageType?.ToString(),
            PolicyViolation = message.PolicyViolation,
            Reactions = reaction,
            ReplyToId = message.ReplyToId,
            Subject = message.Subject,
            Summary = message.Summary,
            Body = new()
            {
                Content = message.Body?.Content,
                ContentType = message.Body?.ContentType?.ToString()
            },
            Attachments = attachments
        };
    }

    /// <summary>
    /// Returns every tab of a channel, with the teamsApp navigation expanded, collected across all
    /// pages into one list.
    /// </summary>
    public List<Microsoft.Graph.Models.TeamsTab> GetTeamChannelTabs(Guid teamId, string channelId)
    {
        ThrowIf.Argument.IsEmpty(teamId, nameof(teamId));
        ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));

        // The page iterator callback appends each tab to this list.
        List<Microsoft.Graph.Models.TeamsTab> teamTabs = new();
        // The first page is requested with $expand=teamsApp, so each tab carries its app details
        // without a separate request per tab.
        TeamsTabCollectionResponse teamTabResult = TaskHelper.ExecuteSyncTask(async () =>
             await GraphService.Application
                 .Teams[teamId.ToString()]
                 .Channels[channelId]
                 .Tabs.GetAsync(requestConfiguration =>
                 {
                     requestConfiguration.Options = new List<IRequestOption>()
                     {
                        GraphService.RetryHandlerOption(nameof(GetTeamChannelTabs))
                     };
                     // $expand takes an array of navigation property names. Here it holds only
                     // teamsApp.
                     requestConfiguration.QueryParameters.Expand = new[] { "teamsApp" };
                 }));

        // The Graph TeamsTab objects are kept as they come, with no mapping to an internal model.
        PageIterator<Microsoft.Graph.Models.TeamsTab, TeamsTabCollectionResponse> teamTabIterator = PageIterator<Microsoft.Graph.Models.TeamsTab, TeamsTabCollectionResponse>
            .CreatePageIterator(GraphService.Application, teamTabResult, teamTab =>
            {
                teamTabs.Add(teamTab);
                return true;
            });

        // Blocks until every next link has been followed.
        TaskHelper.ExecuteSyncTask(() => teamTabIterator.IterateAsync());

        return teamTabs;
    }

    /// <summary>
    /// Gets the team tab details.
    /// </summary>
    /// <param name="teamId">The team identifier.</param>
    /// <param name="channelId">The channel identifier.</param>
    /// <param name="tabId">The tab identifier.</param>
    public Microsoft.Graph.Models.TeamsTab GetTeamTabDetails(string teamId, string channelId, string tabId)
    {
        // All three ids are string path segments and must be non-empty.
        ThrowIf.Argument.IsEmpty(teamId, nameof(teamId));
        ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));
        ThrowIf.Argument.IsEmpty(tabId, nameof(tabId));

        // Unlike the Guid-based methods, teamId is used here as given, without a Guid conversion.
        return TaskHelper.ExecuteSyncTask(async () =>
            await GraphService.Application
                .Teams[teamId]
                .Channels[channelId]
                .Tabs[tabId].GetAsync(requestConfiguration =>
                {
                    requestConfiguration.Options = new List<IRequestOption>()
                    {
                        GraphService.RetryHandlerOption(nameof(GetTeamTabDetails))
                    };
                    // Expands teamsApp, as GetTeamChannelTabs does, so the returned tab includes
                    // its app.
                    requestConfiguration.QueryParameters.Expand = new[] { "teamsApp" };
                }));
    }

    /// <summary>
    /// Gets all messages for all chats perform by a tenant.
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    /// <param name="teamsApiLicensingModelType">Type of the teams API licensing model.</param>
    /// <param name="startDateTime">The start date time.</param>
    /// <param name="endDateTime">The end date time.</param>
    /// <param name="top">The top.</param>
    public IEnumerable<MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Message> GetAllMessagesForAllChats(string userId, MelveVia.Migrate.Migration.Core.Enums.TeamsApiLicensingModelType teamsApiLicensingModelType, DateTime startDateTime, DateTime endDateTime, int top = 0)
    {
        // Fetches the first page synchronously as soon as enumeration starts, then maps the whole
        // page with ConvertChatMessageToMessage before yielding.
        GetAllMessagesGetResponse getAllMessagesGetResponse = GetAllMessagesGetResponse(userId, teamsApiLicensingModelType, startDateTime, endDateTime, top);
        // Select with a method group calls ConvertChatMessageToMessage for each ChatMessage.
        // ToList materialises the entire first page.
        List<MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Message> validMessages = getAllMessagesGetResponse.Value.Select(ConvertChatMessageToMessage).ToList();

        foreach (var message in validMessages)
        {
            yield return message;
        }

        // Each further page is requested with the same filter arguments plus the next link, until
        // a response has no next link.
        while (getAllMessagesGetResponse.OdataNextLink is not null)
        {
            getAllMessagesGetResponse = GetAllMessagesGetResponse(userId, teamsApiLicensingModelType, startDateTime, endDateTime, top, getAllMessagesGetResponse.OdataNextLink);

            // On later pages, messages that convert to null, such as deleted ones, are skipped
            // rather than yielded.
            foreach (ChatMessage msg in getAllMessagesGetResponse.Value)
            {
                var message = ConvertChatMessageToMessage(msg);
                if (message is not null)
                {
                    yield return message;
                }
            }
        }
    }

    /// <summary>
    /// Gets all messages for all chats perform by a tenant.
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    /// <param name="teamsApiLicensingModelType">Type of the teams API licensing model.</param>
    /// <param name="startDateTime">The start date time.</param>
    /// <param name="endDateTime">The end date time.</param>
    /// <param name="top">The top.</param>
    /// <param name="nextLink">The next link.</param>
    public GetAllMessagesGetResponse GetAllMessagesGetResponse(string userId, MelveVia.Migrate.Migration.Core.Enums.TeamsApiLicensingModelType teamsApiLicensingModelType, DateTime startDateTime, DateTime endDateTime, int top, string nextLink = null)
    {
        // The start bound uses ge, so it is inclusive, and the end bound uses lt, so it is
        // exclusive. The format writes T and Z as literal characters around the formatted DateTime
        // components.
        string dateFilterStart = $"createdDateTime ge {startDateTime:yyyy-MM-ddTHH:mm:ssZ}";
        string dateFilterEnd = $"createdDateTime lt {endDateTime:yyyy-MM-ddTHH:mm:ssZ}";

        // Builds the request against the user's Chats.GetAllMessages function. When a next link is
        // given, WithUrl replaces the target URL with it.
        var getAllMessages = GraphService.Application.Users[userId].Chats.GetAllMessages;
        if (!string.IsNullOrEmpty(nextLink))
        {
            getAllMessages = getAllMessages.WithUrl(nextLink);
        }

        // Blocking call that returns one GetAllMessages page. Paging is left to
        // GetAllMessagesForAllChats.
        var message = TaskHelper.ExecuteSyncTask(async () =>
            await getAllMessages.GetAsGetAllMessagesGetResponseAsync(requestConfiguration =>
            {
                requestConfiguration.Options = new List<IRequestOption>()
                {
                    GraphService.RetryHandlerOption(nameof(GetAllMessagesGetResponse))
                };
                // The licensing model is sent as the model query parameter, using the enum
                // member's name from ToString.
                requestConfiguration.QueryParameters.Model = teamsApiLicensingModelType.ToString();
                // Both date conditions are joined with and into one $filter.
                requestConfiguration.QueryParameters.Filter = $"{dateFilterStart} and {dateFilterEnd}";
                requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");

                // top stays at 0 by default, which leaves $top unset and lets the service choose
                // the page size. Only positive values are sent.
                if (top > 0)
                {
                    requestConfiguration.QueryParameters.Top = top;
                }
            }));

        return message;
    }

    /// <summary>
    /// Fetches the team's primary channel. GetChannels calls it before listing channels.
    /// </summary>
    public Channel GetPrimaryChannel(Guid groupId)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        return TaskHelper.ExecuteSyncTask(async () =>
            await GraphService.Application.Teams[groupId.ToString()].PrimaryChannel.GetAsync((requestConfiguration) =>
            {
                // The retry option name includes the group id, in the form GetPrimaryChannel:<id>,
                // which separates calls for different teams.
                requestConfiguration.Options = new List<IRequestOption>()
                {
                    GraphService.RetryHandlerOption($"{nameof(GetPrimaryChannel)}:{groupId}")
                };
            }));
    }

    /// <summary>
    /// Creates a channel with one POST and maps the returned Graph channel. It does not poll any
    /// async operation, unlike CreateChannelWithAsyncOperation.
    /// </summary>
    public ChannelModel CreateChannel(Guid groupId, ChannelModel channelModel, bool waitMode, List<System.Net.HttpStatusCode> ignoreCode)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));
        ThrowIf.Argument.IsNull(channelModel, nameof(channelModel));

        // waitMode decides the payload: members and membership type when false, or created time
        // plus the badRequestOption flag when true. See GetPostChannel.
        var postChannel = GetPostChannel(channelModel, waitMode);

        return O365GroupHelper.BuildChannel(TaskHelper.ExecuteSyncTask(async () =>
            await GraphService.Application.Teams[groupId.ToString()].Channels.PostAsync(postChannel, (requestConfiguration) =>
            {
                // The caller's ignoreCode list goes into the named nonRetryableStatusCodes
                // argument.
                requestConfiguration.Options = new List<IRequestOption>()
                {
                    GraphService.RetryHandlerOption(nameof(CreateChannel),nonRetryableStatusCodes: ignoreCode)
                };
            })));
    }

    public (ChannelMemberModel, string) UpdateChannelMember(Guid groupId, string channelId, ChannelMemberModel channelMemberModel, List<HttpStatusCode> ignoreCode = null)
    {
        ThrowIf.Argument.IsNull(groupId, nameof(groupId));
        ThrowIf.Argument.IsNull(channelId, nameof(channelId));
        ThrowIf.Argument.IsNull(channelMemberModel, nameof(channelMemberModel));

        AadUserConversationMember channelMember = new()
        {
            Roles = channelMemberModel.Roles.ToList(),
            AdditionalData = new Dictionary<string, object>
            {
                {"user@odata.bind", channelMemberModel.UserOdataBind}
            }
        };

        var result = TaskHelper.ExecuteSyncTask(async () =>
            await GraphService.Application.Teams[groupId.ToString()].Channels[channelId].Members.PostAsync(channelMember, (requestConfiguration) =>
            {
                requestConfiguration.Options = new List<IRequestOption>()
                {
                    GraphService.RetryHandlerOption(nameof(UpdateChannelMember),nonRetryableStatusCodes: ignoreCode)
                };
            }));

        string odataType = null;
        // The == true comparison treats a null result as "no type", so the ContainsKey lookup is
        // skipped when nothing came back.
        if (result?.AdditionalData.ContainsKey("@odata.type") == true)
        {
            odataType = result.AdditionalData["@odata.type"]?.ToString();
        }

        // BuildChannelMember receives the raw result, which may be null.
        return (O365GroupHelper.BuildChannelMember(result), odataType);
    }

    /// <summary>
    /// Sends the given Team as a PATCH body to the team and returns what Graph returns.
    /// </summary>
    public Microsoft.Graph.Models.Team UpdateTeam(Guid groupId, Microsoft.Graph.Models.Team team)
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));
        ThrowIf.Argument.IsNull(team, nameof(team));

        return TaskHelper.ExecuteSyncTask(async () => await GraphService.Application
            .Teams[groupId.ToString()].PatchAsync(team, (requestconfig) =>
            {
                // Only the method name is passed to the retry option here.
                requestconfig.Options = new List<IRequestOption>()
                {
                    GraphService.RetryHandlerOption(nameof(UpdateTeam))
                };
            }));
    }

    /// <summary>
    /// Mark a team as having finished migration into teams
    /// </summary>
    /// <param name="groupId">The group for which to finish the migration for</param>
    public void CompleteTeamMigration(Guid groupId)
    {
        // An empty Guid throws before the try block, so that failure is not logged by the catch
        // below.
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        try
        {
            // Posts completeMigration for the team. On success nothing is returned.
            TaskHelper.ExecuteSyncTask(async () => await GraphService.Application
                 .Teams[groupId.ToString()].CompleteMigration.PostAsync((requestConfiguration) =>
                 {
                     requestConfiguration.Options = new List<IRequestOption>()
                     {
                         GraphService.RetryHandlerOption(nameof(CompleteTeamMigration))
                     };
                 }));
        }
        catch (Exception ex)
        {
            // Logs the group id with the error and rethrows the original exception unchanged.
            Logger.Error(ex, $"{groupId}, Marking a team as having finished migration into teams failed.");
            throw;
        }
    }

    /// <summary>
    /// Posts completeMigration for one channel. An error whose message contains
    /// CompleteChannelMigration is logged at Info as already complete and not rethrown, while every
    /// other error is logged and rethrown.
    /// </summary>
    public void CompleteChannelMigration(Guid teamId, string channelId)
    {
        ThrowIf.Argument.IsEmpty(teamId, nameof(teamId));
        ThrowIf.Argument.IsEmpty(teamId, nameof(channelId));

        try
        {
            // Blocking POST to the channel's completeMigration action.
            TaskHelper.ExecuteSyncTask(async () =>
                     await GraphService.Application.Teams[teamId.ToString()].Channels[channelId].CompleteMigration.PostAsync((requestConfiguration) =>
                     {
                         requestConfiguration.Options = new List<IRequestOption>()
                         {
                             GraphService.RetryHandlerOption(nameof(CompleteChannelMigration))
                         };
                     }));
        }
        catch (Exception ex)
        {
            // The match is on message text only, using case-sensitive Contains.
            if (ex.Message.Contains("CompleteChannelMigration"))
            {
                // Structured log template: channelId fills the {channel} placeholder.
                Logger.Info("Already complete {channel}", channelId);
            }
            else
            {
                // Other failures are logged with both ids and rethrown with throw, which keeps the
                // stack trace.
                Logger.Error(ex, $"Marking a channel {channelId} as having finished migration into teams {teamId} failed.");
                throw;
            }
        }
    }

    /// <summary>
    /// Creates an empty team in migrate mode.
    /// </summary>
    /// <param name="createdDateTime">The created date time.</param>
    /// <param name="displayName">Display name.</param>
    /// <param name="email">The email.</param>
    /// <returns></returns>
    public string CreateTeamInMigrationMode(DateTimeOffset? createdDateTime, string displayName, out string email)
    {
        // Creates a team in migration mode from the standard template. It reads the new team id
        // from the Location header of the POST response, then looks up the group to return its
        // mail address through email.
        try
        {
            // email starts empty and is replaced with the group's Mail only after both calls
            // succeed.
            email = string.Empty;
            // The two AdditionalData entries bind the standard template and set teamCreationMode
            // to migration. CreatedDateTime carries the caller's original creation time.
            Team team = new()
            {
                DisplayName = displayName,
                CreatedDateTime = createdDateTime,
                AdditionalData = new Dictionary<string, object>()
                {
                    { "template@odata.bind", "https://graph.microsoft.com/v1.0/teamsTemplates('standard')" },
                    { "@microsoft.graph.teamCreationMode", "migration" }
                }
            };

            // NativeResponseHandler captures the raw HttpResponseMessage, so the Location header
            // can be read. The typed return value of PostAsync is not used.
            var nativeResponseHandler = new NativeResponseHandler();
            TaskHelper.ExecuteSyncTask(async () => await GraphService.Application.Teams.PostAsync(team, (requestConfiguration) =>
            {
                // BadRequest and NotFound are passed as non-retryable status codes for this
                // creation request.
                requestConfiguration.Options = new List<IRequestOption>()
                {
                     GraphService.RetryHandlerOption(nameof(CreateTeamInMigrationMode), nonRetryableStatusCodes: new List<HttpStatusCode>() { HttpStatusCode.BadRequest, HttpStatusCode.NotFound }),
                     new ResponseHandlerOption  {ResponseHandler = nativeResponseHandler }
                };
            }));

            // The handler's Value is cast to HttpResponseMessage. GetLocationHeaderOrThrow then
            // takes the header value or throws with the service Direction.
            var nativeResponse = nativeResponseHandler.Value as HttpResponseMessage;
            var locationHeaderValue = O365GroupHelper.GetLocationHeaderOrThrow(nativeResponse, GraphService.Direction);
            // The id is taken as the 36 characters after the first single quote. For example, in
            // /teams('<id>')/operations('<op>') the first quote is the one before <id>, and 36 is
            // the length of a Guid in its hyphenated text form.
            var locationIndex = locationHeaderValue.IndexOf("'", System.StringComparison.Ordinal);
            string teamId = locationHeaderValue.Substring(locationIndex + 1, 36);

            // The team id is also the group id, so the group resource gives the mail address for
            // the new team.
            var exchangeGroup = TaskHelper.ExecuteSyncTask(async () => await GraphService.Application.Groups[teamId].GetAsync((requestConfiguration) =>
            {
                requestConfiguration.Options = new List<IRequestOption>()
                {
                    GraphService.RetryHandlerOption(nameof(CreateTeamInMigrationMode),nonRetryableStatusCodes: new List<HttpStatusCode>() { HttpStatusCode.BadRequest ,HttpStatusCode.NotFound})
                };
            }));

            // ?. leaves email null if the group lookup returned nothing.
            email = exchangeGroup?.Mail;
            return teamId;
        }
        catch (Exception ex)
        {
            // The display name is logged with the error, and the exception is rethrown.
            Logger.Error(ex, "Failed to create the team " + displayName + " in MigrateMode");
            throw;
        }
    }

    /// <summary>
    /// Add a tab to a specific channel
    /// </summary>
    /// <param name="teamsTab">The model which constitutes this tab</param>
    /// <param name="teamId">The team to add the tabs for</param>
    /// <param name="channelId">The channel to add the tabs to</param>
    public Microsoft.Graph.Models.TeamsTab AddTeamChannelTab(Microsoft.Graph.Models.TeamsTab teamsTab, string teamId, string channelId)
    {
        // A null tab, or an empty team or channel id, throws before the POST.
        ThrowIf.Argument.IsNull(teamsTab, nameof(teamsTab));
        ThrowIf.Argument.IsEmpty(teamId, nameof(teamId));
        ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));

        // teamId is a string here and is used as given. The tab is posted as the caller built it.
        return TaskHelper.ExecuteSyncTask(async () => await GraphService.Application
            .Teams[teamId]
            .Channels[channelId]
            .Tabs.PostAsync(teamsTab, configuration =>
            {
                // The retry option name includes the tab's display name, in the form
                // AddTeamChannelTab:<name>.
                configuration.Options = new List<IRequestOption>()
                {
                    GraphService.RetryHandlerOption(nameof(AddTeamChannelTab) + ":" + teamsTab.DisplayName)
                };
            }));
    }

    /// <summary>
    /// Create a new channel in a Team
    /// </summary>
    /// <param name="teamId">ID of the team to complete the post on</param>
    /// <param name="channelModel">Payload model</param>
    public ChannelModel CreateChannelWithAsyncOperation(Guid teamId, ChannelModel channelModel, bool waitMode)
    {
        // Set from the Location header and then used to poll the async operation until it reports
        // success, failure or the try limit is reached.
        string operationId;

        try
        {
            // Argument checks sit inside the try, so their exceptions are also logged by the catch
            // below before being rethrown.
            ThrowIf.Argument.IsEmpty(teamId, nameof(teamId));
            ThrowIf.Argument.IsNull(channelModel, nameof(channelModel));

            // Captures the raw response, because the operation URL comes only from its Location
            // header.
            var operationIdResult = new NativeResponseHandler();
            var postChannel = GetPostChannel(channelModel, waitMode);
            // The POST result is ignored. The new channel's id is read from the async operation
            // below.
            TaskHelper.ExecuteSyncTask(async () => await GraphService.Application.Teams[teamId.ToString()].Channels.PostAsync(postChannel, (requestConfiguration) =>
            {
                requestConfiguration.Options = new List<IRequestOption>()
                {
                    GraphService.RetryHandlerOption(nameof(CreateChannelWithAsyncOperation)),
                    new ResponseHandlerOption
                    {
                        ResponseHandler = operationIdResult
                    }
                };
            }));

            // Get operation url from header
            var opLocationHeader = O365GroupHelper.GetLocationHeaderOrThrow(operationIdResult.Value as HttpResponseMessage, GraphService.Direction);
            // The operation id is the text after the last single quote in the header. A header
            // without any quote is rejected.
            var idIndex = opLocationHeader.LastIndexOf("'", StringComparison.Ordinal);
            if (idIndex == -1)
            {
                throw new MicrosoftTeamException(GraphService.Direction, "Operation Id is missing: ");
            }
            operationId = opLocationHeader.Substring(idIndex + 1);

            // Stays empty until a Succeeded status yields a target resource location.
            var channelId = string.Empty;
            var keepTrying = true;
            // Each loop pass polls the operation once and then waits 30 seconds. The check
            // currentIndex >= tryCount runs before the increment, so passes with index 0 through
            // 10 give at most 11 polls, about five and a half minutes, before the loop gives up.
            int tryCount = 10;
            int currentIndex = 0;
            while (keepTrying)
            {
                // Polls the current state of the operation. A NotFound answer is not retried, as
                // set in GetAysncOperation.
                TeamsAsyncOperation aysncOperation = GetAysncOperation(teamId, operationId);
                // Structured Trace log: only the first argument fills the {channelName}
                // placeholder, and the status and operation id are passed as extra values.
                Logger.Trace("{channelName}", channelModel.DisplayName, aysncOperation.Status, operationId);
                switch (aysncOperation.Status)
                {
                    // NotStarted and InProgress fall through to the wait with nothing else done,
                    // so the next pass polls again.
                    case TeamsAsyncOperationStatus.NotStarted:
                    case TeamsAsyncOperationStatus.InProgress:
                        {
                            break;
                        }

                    case TeamsAsyncOperationStatus.Succeeded:
                        {
                            // Get the channelId
                            if (string.IsNullOrEmpty(aysncOperation.TargetResourceLocation))
                            {
                                throw new MicrosoftTeamException(GraphService.Direction, "ChannelId is missing on channel creation ");
                            }

                            // Example: a location ending in channels('abc') gives an index at the
                            // c of channels. Adding 8 starts the substring at the opening
                            // parenthesis, giving ('abc'), and the trim below removes the
                            // parentheses and quotes to leave abc.
                            var targetResourceLocation = aysncOperation.TargetResourceLocation;
                            // LastIndexOf with OrdinalIgnoreCase finds the final channels( segment
                            // whatever its case.
                            var channelIdIndex = targetResourceLocation.LastIndexOf("channels(", StringComparison.OrdinalIgnoreCase);
                            if (channelIdIndex == -1)
                            {
                                throw new MicrosoftTeamException(GraphService.Direction, "Operation Id is missing on channel creation: ");
                            }
                            channelId = targetResourceLocation.Substring(channelIdIndex + 8);
                            char[] charsToTrim = { '(', '\'', ')' };
                            // Trim removes only leading and trailing parentheses and single
                            // quotes, so characters inside the id are kept.
                            channelId = channelId.Trim(charsToTrim);
                            // Ends the loop after this pass. The 30-second wait below still runs
                            // once before the loop exits.
                            keepTrying = false;

                            break;
                        }

                    // Invalid, Failed and UnknownFutureValue all end the creation with an
                    // exception that names the status and the channel display name.
                    case TeamsAsyncOperationStatus.Invalid:
                    case TeamsAsyncOperationStatus.Failed:
                    case TeamsAsyncOperationStatus.UnknownFutureValue:
                        {
                            throw new MicrosoftTeamException(GraphService.Direction, $"{aysncOperation.Status} - failed on channel creation {channelModel.DisplayName}");
                        }

                    // Any other enum value throws ArgumentOutOfRangeException, with the status
                    // text as its parameter name.
                    default:
                        {
                            throw new ArgumentOutOfRangeException($"{aysncOperation.Status}");
                        }
                }

                // Join on the current thread with a timeout blocks this thread for the full 30
                // seconds.
                Thread.CurrentThread.Join(TimeSpan.FromSeconds(30));// waiting fixed time

                // Once the limit is reached the loop ends without a channel id, and the empty-id
                // check after the loop throws.
                if (currentIndex >= tryCount)
                {
                    Logger.Debug("Infinity loop is expected to solve {channelName}", nameof(CreateChannelWithAsyncOperation));
                    keepTrying = false;
                }

                currentIndex++;
            }

            // Reached when the poll limit runs out before success, which turns a timeout into an
            // exception.
            if (string.IsNullOrEmpty(channelId))
            {
                throw new MicrosoftTeamException(GraphService.Direction, "ChannelId is missed.: ");
            }

            // Reads the created channel by id, so the caller gets a ChannelModel built from the
            // channel as it now exists.
            return GetChannel(teamId, channelId);
        }
        catch (Exception ex)
        {
            // Logs and rethrows every failure, including argument and timeout exceptions.
            Logger.Error(ex, "Failed to create channel with asynch : ");
            throw;
        }
    }

    /// <summary>
    /// Fetches one channel by team Guid and channel id and maps it with BuildChannel. Unlike most
    /// methods here, it does not check its arguments.
    /// </summary>
    public ChannelModel GetChannel(Guid teamId, string id)
    {
        var channel = TaskHelper.ExecuteSyncTask(async () => await GraphService.Application
            .Teams[teamId.ToString()].Channels[id].GetAsync(q =>
            {
                // The retry option name includes both ids, in the form
                // GetChannel:<team>:<channel>.
                q.Options = new List<IRequestOption>
                {
                    GraphService.RetryHandlerOption($"{nameof(GetChannel)}:{teamId}:{id}")
                };
            }));

        return O365GroupHelper.BuildChannel(channel);
    }


    /// <summary>
    /// Retrieves the info about an existing AysncOperation for a channel creation
    /// Generally used to check status of channel creation and the associated Id
    /// </summary>
    /// <param name="teamId">The team the operation is taking place in</param>
    /// <param name="operationId">The ID of the operation</param>
    /// <returns>TeamsAsyncOperation containing status and associated Ids</returns>
    private TeamsAsyncOperation GetAysncOperation(Guid teamId, string operationId)
    {
        // Both the team Guid and the operation id must be non-empty before the operations URL is
        // built.
        ThrowIf.Argument.IsEmpty(teamId, nameof(teamId));
        ThrowIf.Argument.IsEmpty(operationId, nameof(operationId));

        return TaskHelper.ExecuteSyncTask(async () => await GraphService.Application
            .Teams[teamId.ToString()].Operations[operationId].GetAsync((requestConfiguration) =>
            {
                // Collection expressions build the option list and the status list. NotFound is
                // the only non-retryable status code for this poll.
                List<IRequestOption> objects =
                [
                    GraphService.RetryHandlerOption($"{nameof(GetAysncOperation)}:{teamId}",
                        nonRetryableStatusCodes: [HttpStatusCode.NotFound])
                ];
                requestConfiguration.Options = objects;
            }));
    }

    /// <summary>
    /// Posts a chat message to a channel through the Delegated client, so the post goes through
    /// GraphService.Delegated rather than the Application client.
    /// </summary>
    public ChatMessage CreateChannelMessage(Guid teamdId, string channelId, ChatMessage chatMessage)
    {
        ThrowIf.Argument.IsEmpty(teamdId, nameof(teamdId));
        ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));
        ThrowIf.Argument.IsNull(chatMessage, nameof(chatMessage));

        // Returns the created ChatMessage that Graph sends back.
        return TaskHelper.ExecuteSyncTask(async () => await GraphService.Delegated.Teams[teamdId.ToString()].Channels[channelId].Messages.PostAsync(chatMessage, (requestConfiguration) =>
        {
            requestConfiguration.Options = new List<IRequestOption>()
                {
            GraphService.RetryHandlerOption($"{nameof(CreateChannelMessage)}")
                };
        }));
    }

    /// <summary>
    /// Update an existing tab to a specific channel
    /// </summary>
    /// <param name="teamsTab">The model which constitutes this tab</param>
    /// <param name="teamId">The team to add the tabs for</param>
    /// <param name="channelId">The channel to add the tabs to</param>
    public Microsoft.Graph.Models.TeamsTab UpdateTeamChannelTab(Microsoft.Graph.Models.TeamsTab teamsTab, string teamId, string channelId)
    {
        // The tab's own Id picks which tab is patched, so the tab must carry an Id.
        ThrowIf.Argument.IsNull(teamsTab, nameof(teamsTab));
        ThrowIf.Argument.IsEmpty(teamId, nameof(teamId));
        ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));

        // PATCH sends the whole TeamsTab object as given.
        return TaskHelper.ExecuteSyncTask(async () => await GraphService.Application
            .Teams[teamId]
            .Channels[channelId]
            .Tabs[teamsTab.Id].PatchAsync(teamsTab, configuration =>
            {
                configuration.Options = new List<IRequestOption>()
                {
                    GraphService.RetryHandlerOption(nameof(UpdateTeamChannelTab) + ":" + teamsTab.DisplayName)
                };
            }));
    }

    /// <summary>
    /// Finds a channel by exact display name through an OData filter. Returns null when none
    /// matches, and throws when more than one matches.
    /// </summary>
    public Channel GetChannelByName(string teamId, string channelName)
    {
        ThrowIf.Argument.IsEmpty(teamId, nameof(teamId));
        ThrowIf.Argument.IsEmpty(channelName, nameof(channelName));
        var channels = new List<Channel>();

        var channelResult = TaskHelper.ExecuteSyncTask(async () =>
            await GraphService.Application.Teams[teamId].Channels.GetAsync((requestConfiguration) =>
            {
                requestConfiguration.Options = new List<IRequestOption>()
                {
                     GraphService.RetryHandlerOption(nameof(GetChannelByName))
                };
                // Single quotes are doubled to escape them in the OData string literal. For
                // example, Bob's becomes 'Bob''s' in the filter.
                requestConfiguration.QueryParameters.Filter = $"displayName eq '{channelName.Replace("'", "''")}'";
            }));

        // Collects matches from all pages, so duplicates on later pages are counted too.
        PageIterator<Channel, ChannelCollectionResponse> channelIterator = PageIterator<Channel, ChannelCollectionResponse>
            .CreatePageIterator(GraphService.Application, channelResult, (channel) =>
            {
                channels.Add(channel);
                return true;
            });

        TaskHelper.ExecuteSyncTask(() => channelIterator.IterateAsync());

        // Two or more matches throw a MicrosoftTeamException that names the filter value.
        if (channelResult is not null && channels.Count > 1)
        {
            throw new MicrosoftTeamException(GraphService.Direction, $"More than 1 instance for the filter named '{channelName}' is not supported.");
        }

        // Zero matches give null. One match returns that channel.
        return channels.FirstOrDefault();
    }

    /// <summary>
    /// Builds the channel payload. waitMode false adds every model member as an
    /// AadUserConversationMember and sets the membership type. waitMode true leaves members out,
    /// sets CreatedDateTime in UTC and adds the badRequestOption ignore flag.
    /// </summary>
    private Channel GetPostChannel(ChannelModel channelModel, bool waitMode)
    {
        List<ConversationMember> members = new();

        // Members are built only when they will be sent, in the same waitMode false branch that
        // returns early below.
        if (!waitMode)
        {
            foreach (ChannelMemberModel member in channelModel.ChannelMembers)
            {
                members.Add(new AadUserConversationMember
                {
                    Roles = member.Roles.ToList(),
                    AdditionalData = new Dictionary<string, object>
                    {
                        {"user@odata.bind", member.UserOdataBind}
                    }
                });
            }
        }

        // Description, display name and favourite flag are sent in both modes.
        Channel postChannel = new()
        {
            Description = channelModel.Description,
            DisplayName = channelModel.DisplayName,
            IsFavoriteByDefault = channelModel.IsFavoriteByDefault
        };

        // Early return: the created time and AdditionalData below are not set in this mode.
        if (!waitMode)
        {
            postChannel.Members = members;
            postChannel.MembershipType = O365GroupHelper.GetChannelType(channelModel.MembershipType);
            return postChannel;
        }

        // UtcDateTime converts the DateTimeOffset to a UTC DateTime. A null created time stays
        // null.
        postChannel.CreatedDateTime = channelModel.CreatedDateTime?.UtcDateTime;
        // Adds the @microsoft.graph.badRequestOption annotation with the value ignore to the
        // payload.
        postChannel.AdditionalData = new Dictionary<string, object>
        {
            {"@microsoft.graph.badRequestOption", "ignore"}
        };

        return postChannel;
    }

    /// <summary>
    /// Updates the group channel.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <param name="channelId">The channel identifier.</param>
    /// <param name="channelModel">The channel model.</param>
    /// <param name="waitMode">if set to <c>true</c> [wait mode].</param>
    /// <param name="excludeCode">A list of exception codes, method will skip these codes and log a warning instead.</param>
    public bool UpdateGroupChannel(Guid groupId, string channelId, ChannelModel channelModel, bool waitMode, List<System.Net.HttpStatusCode> excludeCode = null)
    {
        // Only channelId and channelModel are checked here. groupId goes into the URL as it is.
        ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));
        ThrowIf.Argument.IsNull(channelModel, nameof(channelModel));

        // Reuses the creation payload for the PATCH, so waitMode changes which fields are sent.
        var channel = GetPostChannel(channelModel, waitMode);
        // Sets the Id on the payload to the same channelId used in the URL.
        channel.Id = channelId;

        // Blocking PATCH. The caller's excludeCode list goes to the retry option as its fourth
        // argument, with 10 as the second.
        TaskHelper.ExecuteSyncTask(async () =>
         await GraphService.Application.Teams[groupId.ToString()].Channels[channelId].PatchAsync(channel, requestConfiguration =>
         {
             requestConfiguration.Options = new List<IRequestOption>()
             {
                 GraphService.RetryHandlerOption(nameof(UpdateGroupChannel), 10, null, excludeCode)
             };
         }));

        // Returns true whenever the PATCH call returns. The method has no path that returns false.
        return true;
    }

    /// <summary>
    /// Adds the user to the team with the member role through AddTeamMemberOrOwner.
    /// </summary>
    public void AddTeamMember(Guid groupId, string userId, List<HttpStatusCode> ignoreCode = null)
    {
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        // The role string member is placed in the Roles list of the conversation member.
        AddTeamMemberOrOwner(groupId, userId, "member");
    }

    /// <summary>
    /// Posts an AadUserConversationMember to the team's members, with the given role and a
    /// users('&lt;id&gt;') bind URL built from userId.
    /// </summary>
    private void AddTeamMemberOrOwner(Guid groupId, string userId, string aadRole)
    {
        // aadRole becomes the only entry in Roles. AddTeamOwner passes owner, and AddTeamMember
        // passes member.
        AadUserConversationMember aadUserConversationMember = new()
        {
            Roles = new List<string> { aadRole },
            AdditionalData = new Dictionary<string, object>
            {
                {"user@odata.bind", string.Format("https://graph.microsoft.com/v1.0/users('{0}')", userId)}
            }
        };

        // Unlike the other calls here, no retry option or request configuration is attached.
        TaskHelper.ExecuteSyncTask(async () => await GraphService.Application.Teams[groupId.ToString()].Members.PostAsync(aadUserConversationMember));
    }

    /// <summary>
    /// Same as AddTeamMember, but with the owner role.
    /// </summary>
    public void AddTeamOwner(Guid groupId, string userId, List<HttpStatusCode> ignoreCode = null)
    {
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        // The owner role is sent in Roles.
        AddTeamMemberOrOwner(groupId, userId, "owner");
    }

    /// <summary>
    /// Gets all channel members.
    /// </summary>
    /// <param name="groupId">The group identifier.</param>
    /// <param name="channelId">The channel identifier.</param>
    /// <returns></returns>
    public List<ChannelMemberModel> GetAllChannelMembers(Guid groupId, string channelId)
    {
        // Both ids must be non-empty before the AllMembers URL is built.
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));
        ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));
        // Filled by the iterator callback across all pages.
        List<ChannelMemberModel> users = new();

        // Uses the channel's AllMembers endpoint rather than Members.
        var usersResult = TaskHelper.ExecuteSyncTask(async () => await GraphService.Application.Teams[groupId.ToString()].Channels[channelId].AllMembers.GetAsync(requestConfiguration =>
        {
            // The retry option name here is the literal AllMembers rather than the method name.
            // Forbidden is the only status code passed in the fourth argument slot.
            requestConfiguration.Options = new List<IRequestOption>()
            {
                GraphService.RetryHandlerOption(
                    "AllMembers",
                    10,
                    null,
                    new List<HttpStatusCode>() { HttpStatusCode.Forbidden })
            };
        }));

        // Each member is mapped through BuildChannelMember, in the same way as GetChannelMembers.
        PageIterator<ConversationMember, ConversationMemberCollectionResponse> usrIterator =
            PageIterator<ConversationMember, ConversationMemberCollectionResponse>
            .CreatePageIterator(GraphService.Application, usersResult, (member) =>
            {
                users.Add(O365GroupHelper.BuildChannelMember(member));

                return true;
            });

        // Blocks until every page has been read, then the full list is returned.
        TaskHelper.ExecuteSyncTask(() => usrIterator.IterateAsync());

        return users;
    }
}
