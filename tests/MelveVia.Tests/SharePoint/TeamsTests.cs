/*
 * Tests Teams and Office 365 group migration code with interfaces answered by DispatchProxy
 * recorders and Graph requests answered by an HttpMessageHandler. Fake builds a proxy whose
 * Answering half looks each call up by method name and keeps every call and its arguments in
 * order; property getters are keyed as "get_Name". GraphServiceOn builds a real GraphService, then
 * puts a GraphServiceClient over the handler into its application client field by reflection, so a
 * service made on it sends every request to the handler, which records method, path and body
 * before replying. RegisterStatistics runs before each service is built, so the shared DIProvider
 * already holds a statistics manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Service;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.O365Group;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.O365Group.TeamsMetadata;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions.Authentication;
using Xunit;
using BackupRestoreTests = MelveVia.Tests.Storage.BackupRestoreTests;

namespace MelveVia.Tests.SharePoint
{
    // Teams and Office 365 groups: a channel tab rebuilt for the destination team, what a channel
    // message carries (reply, quoted author, rehydration footer), the state list
    // on the group site that maps source ids to destination ids, and the admin's temporary access
    // to a group it does not own.
    // The Graph services register the statistics manager in the global DIProvider.
    [Collection("DIProvider")]
    public class TeamsTests
    {
        // Answers each call by the method's name from a table; records every call it gets.
        public class Answering : DispatchProxy
        {
            /// <summary>
            /// Keyed by method name only, so all overloads of a name share one answer.
            /// </summary>
            public Dictionary<string, Func<object[], object>> Answers { get; set; } = new();

            /// <summary>
            /// Kept in call order; the tests count entries and read arguments by position.
            /// </summary>
            public List<(string Name, object[] Args)> Calls { get; } = new();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Recorded before the table is consulted, so calls with no answer are counted too;
                // test assertions on call counts rely on this.
                Calls.Add((targetMethod.Name, args));
                if (Answers.TryGetValue(targetMethod.Name, out var answer))
                {
                    return answer(args);
                }

                // With no answer, a value-type return gets its default instance, because null
                // cannot be unboxed to a value type; void and reference returns give null.
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }

        /// <summary>
        /// Hands back both views of the one proxy object: T for the code under test, Answering for
        /// the test's assertions.
        /// </summary>
        private static (T Proxy, Answering Recorder) Fake<T>(Dictionary<string, Func<object[], object>> answers = null) where T : class
        {
            var proxy = DispatchProxy.Create<T, Answering>();
            // The generated proxy type derives from Answering and implements T, so the cast
            // through object reaches the recorder.
            var recorder = (Answering)(object)proxy;
            recorder.Answers = answers ?? new();
            return (proxy, recorder);
        }

        // Answers the Graph client's requests in place of the service; records each request and
        // its body.
        private sealed class GraphReplies : HttpMessageHandler
        {
            /// <summary>
            /// Read on every request, so it may be set after construction and may read Requests, as
            /// the paging test does.
            /// </summary>
            public Func<HttpRequestMessage, HttpResponseMessage> Reply { get; set; }

            /// <summary>
            /// Each entry is "METHOD path?query" without the host, e.g. "POST /v1.0/teams", with
            /// the body or null.
            /// </summary>
            public List<(string Request, string Body)> Requests { get; } = new();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The request is added before Reply runs, so inside Reply Requests.Count already
                // includes the current request.
                Requests.Add(($"{request.Method} {request.RequestUri.PathAndQuery}", request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken)));
                return Reply(request);
            }
        }

        /// <summary>
        /// A 200 reply with a UTF-8 JSON body, enough for the Graph client to parse.
        /// </summary>
        private static HttpResponseMessage Json(string json) => new(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") };

        // One of the Graph services, made by its own constructor on a Graph service whose
        // application client sends its requests to the replies.
        private static T GraphServiceOn<T>(GraphReplies replies, string serviceTypeName)
        {
            // The statistics manager is registered before the service is constructed, as the class
            // comment requires.
            BackupRestoreTests.RegisterStatistics();
            var (resolver, _) = Fake<IGraphConfigurationResolver>();
            var graph = new GraphService(resolver);
            // Replaces the auto-property's backing field; the anonymous provider adds no token, so
            // no sign-in happens.
            typeof(GraphService).GetField("<Application>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!
                .SetValue(graph, new global::Microsoft.Graph.GraphServiceClient(new HttpClient(replies), new AnonymousAuthenticationProvider()));
            typeof(GraphService).GetField("_configurationResolver", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(graph, resolver);
            // The service type is found by name in GraphService's assembly, and GetType throws if
            // no such type is found; its constructor takes the resolver and the GraphService.
            return (T)Activator.CreateInstance(typeof(GraphService).Assembly.GetType(serviceTypeName, true)!, resolver, graph);
        }

        [Fact]
        public void A_website_tab_keeps_its_address_and_binds_its_app_and_an_update_carries_only_a_changed_name()
        {
            // The second argument is the destination team's mail address.
            var builder = new TeamChannelTabBuilder(new Configuration(false), "team@fabrikam.test");
            var source = new InternalTeamChannelTab
            {
                Id = "t1", DisplayName = "Intranet", ChannelName = "General", TeamsAppId = TeamsTabAppIdConstants.WebsiteTab,
                TabConfiguration = new TabConfiguration { ContentUrl = "https://intranet.contoso.test/" }
            };

            var created = builder.BuildTeamsTab(source);

            Assert.Equal(("Intranet", "https://intranet.contoso.test/"), (created.DisplayName, created.Configuration.ContentUrl));
            Assert.Equal("https://graph.microsoft.com/v1.0/appCatalogs/teamsApps/" + TeamsTabAppIdConstants.WebsiteTab, created.AdditionalData["teamsApp@odata.bind"]);

            var destination = new InternalTeamChannelTab { Id = "d1", DisplayName = "Old name", TeamsAppId = TeamsTabAppIdConstants.WebsiteTab };
            // The names differ, so the update carries the destination tab's id with the source
            // name.
            var update = builder.BuildTeamsTabUpdate(source, destination);
            Assert.Equal(("d1", "Intranet"), (update.Id, update.DisplayName));
            // Identical tabs give an update whose DisplayName is null, so no rename is sent.
            Assert.Null(builder.BuildTeamsTabUpdate(source, source).DisplayName);

            // A tab of an app the migration does not carry has nothing to point at.
            Assert.Null(builder.BuildTeamsTab(new InternalTeamChannelTab { TeamsAppId = "com.microsoft.teamspace.tab.planner", TabConfiguration = new TabConfiguration() }));
        }

        [Fact]
        public void A_channel_message_gives_its_reply_and_quote_author_and_a_rehydration_footer_its_two_ids()
        {
            var builder = new TeamMessageBuilder();
            // The div with id ReplyId names the replied-to message in data-message; the Mention
            // span's itemid names the quoted author.
            const string body = "<div id=\"ReplyId\" data-message=\"m-41\"></div><blockquote><span itemscope itemtype=\"http://schema.skype.com/Mention\" itemid=\"8:orgid:a1\">Ann</span> said</blockquote>";

            Assert.Equal("m-41", builder.ParseReplyToId(body));
            Assert.Equal("8:orgid:a1", builder.ParseQuoteAuthorId(body));
            // The quoted author's name is first swapped for its id, so the replacement finds the
            // id as span text and puts the mail address there.
            Assert.Contains(">ann@fabrikam.test<", builder.ReplaceQuoteAuthor(body.Replace(">Ann<", ">8:orgid:a1<"), "ann@fabrikam.test"));
            // With no quote, the result is an empty string rather than the unchanged body.
            Assert.Equal(string.Empty, builder.ReplaceQuoteAuthor("<p>no quote</p>", "ann@fabrikam.test"));

            // Identifier and footer are built from the builder's own templates, so parsing is
            // checked against the exact format it writes.
            var identifier = string.Format(TeamMessageBuilder.MESSAGE_IDENTIFIER_TEMPLATE, "entry-9", "chat-3");
            var footer = string.Format(TeamMessageBuilder.PRIVATE_CHAT_REHYDRATION_MESSAGE_FOOTER_TEMPLATE, "Teams Chats", identifier);
            var parsed = builder.ParsePrivateChatRehydrationMessageIdentifier("<p>hello</p>" + footer);
            // The first template argument comes back as LatestMessageEntryId and the second as
            // RehydrationMessageId.
            Assert.Equal(("entry-9", "chat-3"), (parsed.LatestMessageEntryId, parsed.RehydrationMessageId));
            Assert.Null(builder.ParsePrivateChatRehydrationMessageIdentifier("<p>hello</p>"));
        }

        [Fact]
        public void A_full_rehydration_chat_takes_a_message_newer_than_its_oldest_entry_out_of_order_and_drops_that_oldest()
        {
            var chat = new InternalPrivateChatRehydrationMessage();
            var start = new DateTime(2025, 3, 1, 9, 0, 0, DateTimeKind.Utc);
            // Days 9 and 10 are left out, so m11 is the newest entry and m0 the oldest.
            foreach (var day in new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 11 })
            {
                chat.AddMessageEntry(new InternalMailMessage { Id = "m" + day, EmailDate = start.AddDays(day) });
            }

            // m10 arrives after the newer m11, out of date order, yet is still kept because it is
            // newer than m0.
            chat.AddMessageEntry(new InternalMailMessage { Id = "m10", EmailDate = start.AddDays(10) });

            // The entry count stays at the class's cap after eleven entries have been added,
            // because the oldest one, m0, is dropped.
            Assert.Equal(InternalPrivateChatRehydrationMessage.PRIVATE_CHAT_REHYDRATION_MESSAGES_COUNT, chat.GetMessageEntries().Count);
            Assert.Contains("m10", chat.GetMessageEntries().Keys);
            Assert.DoesNotContain("m0", chat.GetMessageEntries().Keys);
        }

        [Fact]
        public void A_missing_state_list_is_created_with_four_note_columns_and_its_rows_read_back_as_mappings()
        {
            var listId = Guid.NewGuid();
            // The CSOM proxy gives a site id, the list it is asked to create, and one row whose
            // columns hold source id, destination id and item type.
            var (csom, csomCalls) = Fake<IOneDriveCsom>(new()
            {
                [nameof(IOneDriveCsom.GetSiteIdByUrl)] = _ => "site-1",
                [nameof(IOneDriveCsom.CreateSharePointList)] = _ => new InternalSharePointList { Id = listId },
                [nameof(IOneDriveCsom.ReadListItems)] = _ => new List<CustomListItem>
                {
                    new CustomListItem { Id = 4, Fields = new Dictionary<string, object>
                    {
                        [SharePointHelper.TeamsCustomList_UniqueCol_SourceItemId] = "src",
                        [SharePointHelper.TeamsCustomList_UniqueCol_DestinationItemId] = "dst",
                        [SharePointHelper.TeamsCustomList_UniqueCol_ItemType] = "Plan"
                    } }
                }
            });
            // The site has no lists, so the metadata list is missing and SetUpMetadata must create
            // it.
            var (sites, _) = Fake<ISitesService>(new() { [nameof(ISitesService.GetSiteSharePointLists)] = _ => new List<List>() });
            var (graph, _) = Fake<IGraphService>(new() { [$"get_{nameof(IGraphService.Sites)}"] = _ => sites });
            var manager = new TeamMetadataManager(graph, csom, "https://contoso.test/sites/team");

            manager.SetUpMetadata("MigrationPlannerMetadata");

            // Argument 1 of each field call is read as the column name and argument 3 as its field
            // XML.
            var columns = csomCalls.Calls.Where(c => c.Name == nameof(IOneDriveCsom.CreateListFieldFromXml)).ToList();
            Assert.Equal(new[] { "SourceItemId", "DestinationItemId", "ItemType", "AdditionalData" }, columns.Select(c => (string)c.Args[1]));
            Assert.All(columns, c => Assert.Contains("Type='Note'", (string)c.Args[3]));
            // The created list's id is then found again by its title.
            Assert.Equal(listId.ToString(), manager.GetMetadataIdByListTitle("MigrationPlannerMetadata"));

            var entry = Assert.Single(manager.GetMetadataItems(listId.ToString()));
            // The row's id comes from the list item, and the ItemType text "Plan" is read as
            // TeamMetadataItemType.Plan.
            Assert.Equal((4, "src", "dst", TeamMetadataItemType.Plan), (entry.ListItemId, entry.TeamMetadataSourceId, entry.TeamMetadataDestinationId, entry.TeamMetadataItemType));
        }

        [Fact]
        public void The_admin_gets_only_the_group_roles_it_lacks_and_they_are_recorded_for_removal()
        {
            var groupId = Guid.NewGuid();
            // The user table maps the admin's mail to a directory user; its UniqueId is the id
            // that ends up in the record.
            var (users, _) = Fake<IUsersService>(new()
            {
                [$"get_{nameof(IUsersService.AllUsers)}"] = _ => new Dictionary<string, UserGroupDetailed>
                {
                    ["admin@contoso.test"] = new UserGroupDetailed { UniqueId = "ad-admin" }
                }
            });
            // The admin is a member of the group but not an owner, so only the owner role is
            // missing.
            var (groups, groupCalls) = Fake<IGroupsService>(new()
            {
                [nameof(IGroupsService.GetGroupMembers)] = _ => new List<InternalSystemGroupMember>
                {
                    new InternalSystemGroupMember { MemberId = "admin@contoso.test", MemberType = "member", GroupId = groupId.ToString() }
                }
            });
            var (graph, _) = Fake<IGraphService>(new()
            {
                [$"get_{nameof(IGraphService.Users)}"] = _ => users,
                [$"get_{nameof(IGraphService.Groups)}"] = _ => groups
            });
            var args = new CheckAddAdminOwnerMemberGroupArgs { IsExport = true, AdminEmail = "admin@contoso.test", GraphService = graph, GroupId = groupId };
            // PermissionsToRemove is a static list shared by every caller, so records for this
            // group are cleared before and after the test.
            O365GroupHelper.PermissionsToRemove.RemoveAll(p => p.GroupId == groupId);

            O365GroupHelper.CheckAddAdminOwnerMemberGroup(args);

            // Members are read and then an owner is added; AddGroupMember is never called, because
            // membership exists already.
            Assert.Equal(new[] { nameof(IGroupsService.GetGroupMembers), nameof(IGroupsService.AddGroupOwner) }, groupCalls.Calls.Select(c => c.Name));
            var recorded = Assert.Single(O365GroupHelper.PermissionsToRemove, p => p.GroupId == groupId);
            // The record holds the directory id, the export flag and exactly one added permission,
            // "owner".
            Assert.Equal(("ad-admin", true, "owner"), (recorded.ActiveDirectoryUserId, recorded.IsExport, recorded.PermissionsAdded.Single()));

            // A group the admin owns already is left alone.
            args.IsOwnedObject = true;
            O365GroupHelper.CheckAddAdminOwnerMemberGroup(args);
            // With IsOwnedObject set, the second run makes no group call at all, so the count
            // stays at the first run's two.
            Assert.Equal(2, groupCalls.Calls.Count);
            O365GroupHelper.PermissionsToRemove.RemoveAll(p => p.GroupId == groupId);
        }

        [Fact]
        public void A_shared_or_standard_channel_is_created_as_such_and_an_unknown_type_stays_unknown()
        {
            // Every request gets the same created shared channel back, whatever it asked for.
            var replies = new GraphReplies { Reply = _ => Json("""{"id":"c9","displayName":"Board","membershipType":"shared"}""") };
            var teams = GraphServiceOn<ITeamsService>(replies, "TeamsService");

            var channel = teams.CreateChannel(Guid.NewGuid(), new ChannelModel { DisplayName = "Board", MembershipType = "shared", ChannelMembers = [] }, false, null);

            // The single request's body sends the membership type as the lower-case text "shared".
            Assert.Equal("shared", JsonDocument.Parse(replies.Requests.Single().Body).RootElement.GetProperty("membershipType").GetString());
            // The returned model takes its id from the reply and gives the type as "Shared".
            Assert.Equal(("c9", "Shared"), (channel.Id, channel.MembershipType));
            // Text that names no known type maps to UnknownFutureValue rather than failing.
            Assert.Equal(ChannelMembershipType.UnknownFutureValue, global::MelveVia.Migrate.Migration.Microsoft.O365GroupHelper.GetChannelType("unknownFutureValue"));

            // The team import asks for every other channel as a standard one.
            teams.CreateChannel(Guid.NewGuid(), new ChannelModel { DisplayName = "Plans", MembershipType = "standard", ChannelMembers = [] }, false, null);
            // The last request is the second channel's creation, sent with "standard".
            Assert.Equal("standard", JsonDocument.Parse(replies.Requests.Last().Body).RootElement.GetProperty("membershipType").GetString());
        }

        [Fact]
        public void The_latest_messages_of_a_chat_are_as_many_as_asked_for_and_older_pages_are_not_read()
        {
            // Four pages of two messages, newest first; each but the last links to the next.
            var replies = new GraphReplies();
            replies.Reply = _ =>
            {
                // The count includes the current request, so the first reply is page 1 with m1 and
                // m2 and a link to skiptoken 2; page 4 would have no link.
                var page = replies.Requests.Count;
                var next = page < 4 ? $",\"@odata.nextLink\":\"https://graph.microsoft.com/v1.0/chats/c1/messages?$skiptoken={page + 1}\"" : "";
                return Json($"{{\"value\":[{{\"id\":\"m{2 * page - 1}\"}},{{\"id\":\"m{2 * page}\"}}]{next}}}");
            };
            // Asked for three messages, the service reads page 1 (m1, m2), takes m3 from page 2,
            // and never requests page 3.
            var chats = GraphServiceOn<IChatsService>(replies, "MelveVia.Migrate.Migration.Microsoft.Service.ChatService");

            var messages = chats.GetLatestChatMessages("c1", 3);

            Assert.Equal(["m1", "m2", "m3"], messages.Select(m => m.Id));
            Assert.Equal(2, replies.Requests.Count);
        }

        [Fact]
        public void A_team_is_created_in_migration_mode_and_gives_its_id_and_mail()
        {
            var teamId = Guid.NewGuid();
            // The POST is answered 202 Accepted with a Location naming the team inside
            // teams('...'); any other request gets the team with its mail.
            var replies = new GraphReplies
            {
                Reply = request => request.Method == HttpMethod.Post
                    ? new HttpResponseMessage(HttpStatusCode.Accepted) { Headers = { Location = new Uri($"/teams('{teamId}')/operations('op-1')", UriKind.Relative) } }
                    : Json($"{{\"id\":\"{teamId}\",\"mail\":\"design@contoso.test\"}}")
            };
            var teams = GraphServiceOn<ITeamsService>(replies, "TeamsService");

            // The returned id is the team id from the Location, and the mail comes from the team
            // read afterwards.
            Assert.Equal(teamId.ToString(), teams.CreateTeamInMigrationMode(new DateTimeOffset(2020, 3, 14, 11, 22, 17, TimeSpan.Zero), "Design", out var email));
            Assert.Equal("design@contoso.test", email);

            var created = JsonDocument.Parse(replies.Requests[0].Body).RootElement;
            Assert.Equal("POST /v1.0/teams", replies.Requests[0].Request);
            // The creation body sets teamCreationMode to migration and binds the standard
            // template.
            Assert.Equal("migration", created.GetProperty("@microsoft.graph.teamCreationMode").GetString());
            Assert.Equal("https://graph.microsoft.com/v1.0/teamsTemplates('standard')", created.GetProperty("template@odata.bind").GetString());
            // No string value may end in "('", as a bind URL would if the value inside its
            // parentheses were left empty.
            Assert.DoesNotContain(created.EnumerateObject(), p => p.Value.ValueKind == JsonValueKind.String && p.Value.GetString().EndsWith("('"));
        }
    }
}
