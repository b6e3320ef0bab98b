/*
 * Builds the Teams group importer without running its constructor, writes its private fields by
 * reflection, and answers its Graph, configuration, CSOM and metadata calls through DispatchProxy
 * recorders. Each recorder looks up an answer by method name and keeps every call's name and
 * arguments. Each test runs ProcessGroup or ProcessTeamChannelMessages once. It then checks the
 * returned group and the recorded calls to see which groups, teams and channels were found,
 * created, reused or completed, and in what order. Graph builds the users, groups and teams
 * services for one test, and Importer assembles the importer around them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using InternalO365Group = MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces.InternalO365Group;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.O365Group.TeamsMetadata;
using Microsoft.Graph.Models;
using Xunit;
using MicrosoftTeamChannelMessageArgs = MelveVia.Migrate.Migration.Microsoft.Models.Args.MicrosoftTeamChannelMessageArgs;
using Team = Microsoft.Graph.Models.Team;
using UserType = MelveVia.Migrate.Migration.Core.UserType;
using Fake = MelveVia.Tests.SharePoint.TeamsTests.Answering;

namespace MelveVia.Tests.SharePoint
{
    // The Teams group import (014's TeamsGroupImporter) against a recorded Graph: the destination
    // group found or created, the team of the migration history reused or replaced, the channels
    // mapped, and a direct migration completed channel by channel before the team. Its constructor
    // connects to Graph, so the importer is made without it and handed the stand-ins it would hold.
    public class TeamsGroupImportTests
    {
        /// <summary>
        /// The resolver reports this as the admin user name, and it is also a key in the user
        /// directory. That is how the admin resolves to "u-admin" when it is added as a private
        /// channel's second owner.
        /// </summary>
        private const string Admin = "admin@contoso.test";
        private const string SiteUrl = "https://contoso.sharepoint.test/sites/Design";

        private sealed class Graph
        {
            public readonly IGraphService Service;
            public readonly Fake Users, Groups, Teams;

            /// <summary>
            /// adminOwns is what GetCachedUserOwnedObjects returns as the admin's owned objects.
            /// The first test passes the destination group's id here and then asserts that no
            /// AddGroupOwner call was made.
            /// </summary>
            public Graph(Dictionary<string, Func<object[], object>> groups, Dictionary<string, Func<object[], object>> teams, params string[] adminOwns)
            {
                // Users keyed by email. The first test expects channel member emails to come back
                // as these UniqueId values ("u-ann", "u-admin").
                var allUsers = new Dictionary<string, UserGroupDetailed>
                {
                    [Admin] = new() { UniqueId = "u-admin", Email = Admin },
                    ["ann@contoso.test"] = new() { UniqueId = "u-ann", Email = "ann@contoso.test" }
                };
                // Answer keys are method names as the proxy receives them, so a property getter is
                // "get_" followed by the property name.
                Users = Make<IUsersService>(new() { ["get_AllUsers"] = _ => allUsers, ["GetCachedUserOwnedObjects"] = _ => adminOwns.ToList() }, out var users);
                Groups = Make<IGroupsService>(groups, out var groupsService);
                Teams = Make<ITeamsService>(teams, out var teamsService);
                // Everything the importer reaches through the top-level service lands on one of
                // the three recorders, so tests read Users, Groups or Teams Calls to see it.
                Make<IGraphService>(new() { ["get_Users"] = _ => users, ["get_Groups"] = _ => groupsService, ["get_Teams"] = _ => teamsService }, out Service);
            }
        }

        /// <summary>
        /// DispatchProxy.Create returns an instance of the recorder type that implements T. The
        /// cast through object recovers that recorder so its answers can be set before anything
        /// uses the proxy. The caller hands the proxy to the code under test and keeps the returned
        /// recorder to read its Calls.
        /// </summary>
        private static Fake Make<T>(Dictionary<string, Func<object[], object>> answers, out T proxy) where T : class
        {
            proxy = DispatchProxy.Create<T, Fake>();
            var recorder = (Fake)(object)proxy;
            recorder.Answers = answers;
            return recorder;
        }

        /// <summary>
        /// GetUninitializedObject skips the constructor and every field initializer. Any field the
        /// tested path reads must therefore be set here, collections included, or it stays null.
        /// Passing true to GetType makes a missing type throw at once.
        /// </summary>
        private static IO365GroupImporter Importer(Graph graph, Configuration configuration, Dictionary<string, object> fields = null)
        {
            var type = typeof(IO365GroupImporter).Assembly.GetType("TeamsGroupImporter", true);
            var importer = RuntimeHelpers.GetUninitializedObject(type);
            Make<IGraphConfigurationResolver>(new() { ["get_Configuration"] = _ => configuration, ["get_AdminUserName"] = _ => Admin }, out var resolver);
            Make<IUserStatistics>(new(), out var statistics);
            Make<IOneDriveCsom>(new() { ["GetSiteIdByUrl"] = _ => "site-1" }, out var csom);
            // The defaults make "design-src|design" both ExportName|ImportName and the second
            // test's recorded TeamMetadataSourceId.
            var values = new Dictionary<string, object>
            {
                ["_configurationResolver"] = resolver, ["_graphHelper"] = graph.Service, ["_userStatistics"] = statistics, ["_oneDriveClientContext"] = csom,
                ["_userProfile"] = new UserConfiguration { ImportName = "design", ExportName = "design-src", ObjectType = UserType.MicrosoftTeam, ProcessDocuments = true },
                ["_importName"] = "design", ["_formattedTeamsStateSourceId"] = "New-1", ["_formattedExportToImportCreationName"] = "design-src|design",
                ["_channels"] = new Dictionary<string, string>(), ["channelsReversed"] = new Dictionary<string, string>(), ["_existingTeamGroupOwnerIds"] = new List<string>(),
                ["_adjustedMappings"] = new List<TeamMetadataEntry>(), ["_existingMappings"] = new List<TeamMetadataEntry>(),
                ["_adjustedMessageToReplyMappings"] = new Dictionary<string, string>(), ["_exportIdHashCodes"] = new HashSet<string>()
            };
            // Caller fields replace defaults of the same name or add new ones. For example, the
            // third test supplies its own channelsReversed.
            foreach (var field in fields ?? new())
                values[field.Key] = field.Value;
            // GetField with Instance|NonPublic finds only fields declared on this type, not
            // private ones of a base class. A misspelt name returns null, and SetValue on it then
            // throws, so the test fails here.
            foreach (var value in values)
                type.GetField(value.Key, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(importer, value.Value);
            return (IO365GroupImporter)importer;
        }

        private static ChannelModel Channel(string id, string name, string membership = "standard", bool primary = false, List<ChannelMemberModel> members = null) =>
            new() { Id = id, DisplayName = name, MembershipType = membership, IsPrimary = primary, ChannelMembers = members };

        /// <summary>
        /// The group is found by email and the admin already owns it. The destination has only its
        /// primary General channel, while the source has General, a standard Plans channel and a
        /// private Board channel.
        /// </summary>
        [Fact]
        public void A_post_migration_team_import_uses_the_existing_group_and_creates_only_the_channels_it_lacks()
        {
            var destinationId = Guid.NewGuid();
            // CreateChannel echoes the channel it was given (argument 1) back with the id "d-"
            // plus its name. GetChannelFileSystemInfo returns the folder of Board's own site.
            var graph = new Graph(
                new() { ["GetInternalGroupByEmail"] = _ => new InternalO365Group { GroupId = destinationId, Email = "design@contoso.test" }, ["GetO365GroupSharePointUrl"] = _ => SiteUrl },
                new()
                {
                    ["GetTeam"] = _ => new Team(), ["GetChannels"] = _ => new List<ChannelModel> { Channel("d-general", "General", primary: true) },
                    ["CreateChannel"] = a => Channel("d-" + ((ChannelModel)a[1]).DisplayName, ((ChannelModel)a[1]).DisplayName),
                    ["GetChannelFileSystemInfo"] = _ => new DriveItem { WebUrl = SiteUrl + "-Board/Shared Documents/Board" }
                }, destinationId.ToString());
            var configuration = new Configuration(false) { Office365GroupDocumentLibraryName = "Documents" };
            var importer = Importer(graph, configuration);
            var source = new InternalO365Group
            {
                GroupId = Guid.NewGuid(), Name = "Design", ImportId = "design", Members = [],
                Team = new TeamModel
                {
                    Channels =
                    [
                        Channel("s-general", "General", primary: true), Channel("s-plans", "Plans"),
                        Channel("s-board", "Board", "private", members: [new ChannelMemberModel { Email = "ann@contoso.test", Roles = ["owner"] }])
                    ]
                }
            };

            var group = importer.ProcessGroup(source);

            // The id is the destination group's. The group exists there but not in migration
            // history, because no history entry was supplied.
            Assert.Equal((destinationId, true, false), (group.GroupId, group.GroupExistsInDestination, group.GroupIdExistsInMigrationHistory));
            Assert.DoesNotContain(graph.Groups.Calls, c => c.Name is "CreateGroup" or "CreateTeamFromGroup" or "AddGroupOwner");
            // Argument 1 is the channel sent for creation and argument 2 is a flag, which every
            // call here must pass as false.
            var created = graph.Teams.Calls.Where(c => c.Name == "CreateChannel").Select(c => ((ChannelModel)c.Args[1], (bool)c.Args[2])).ToList();
            // General is not created because the destination already has a primary channel, and
            // the others follow source order.
            Assert.Equal(["Plans", "Board"], created.Select(c => c.Item1.DisplayName));
            Assert.All(created, c => Assert.False(c.Item2));
            // The private channel carries its owner, and the admin as a second owner so that it can be written.
            Assert.Equal(["u-ann", "u-admin"], created[1].Item1.ChannelMembers.Select(m => m.UserId));
            // The standard channel is sent with an empty member list rather than null.
            Assert.Empty(created[0].Item1.ChannelMembers);
            // Both channels on the group site map to SiteUrl. Board maps to its own site, which
            // the test expects to be the folder's WebUrl cut before "/Shared Documents".
            Assert.Equal(new Dictionary<string, string> { ["s-general"] = SiteUrl, ["s-plans"] = SiteUrl, ["s-board"] = SiteUrl + "-Board" }, importer.Channels);
        }

        [Fact]
        public void A_direct_migration_reuses_the_recorded_team_while_it_lives_else_creates_one_in_migration_mode_and_records_it()
        {
            var recordedId = Guid.NewGuid();
            var newId = Guid.NewGuid();
            // Each pass builds a new entry, so a row changed while replacing the team cannot carry
            // into the other pass. ListItemId 7 is checked when the row is written back.
            TeamMetadataEntry Recorded() => new()
            {
                ListItemId = 7, TeamMetadataSourceId = "design-src|design", TeamMetadataDestinationId = recordedId.ToString(), TeamMetadataItemType = TeamMetadataItemType.Team,
                TeamMetadataAdditionalData = new DirectMigrationTeamAdditionalData { IsFinalized = true, TeamEmail = "design@contoso.test" }.ToString()
            };
            var configuration = new Configuration(false) { TeamsDirectMigration = true, Office365GroupTimeoutCheck = 600000 };

            // Pass one finds the recorded team alive and reuses it. Pass two finds it gone
            // (liveness returns null) and must replace it.
            foreach (var alive in new[] { true, false })
            {
                // The lambda writes a[2], the third argument. The test then expects the new team's
                // email, design2, on the returned group, so the value written there is the one the
                // importer receives.
                var graph = new Graph(
                    new() { ["GetGroupLivenessById"] = _ => alive ? new Group() : null, ["GetO365GroupSharePointUrl"] = _ => SiteUrl, ["GetGroupDrive"] = _ => new Drive(), ["GetGroupConversations"] = _ => new List<Conversation>() },
                    new() { ["GetTeam"] = _ => new Team(), ["CreateTeamInMigrationMode"] = a => { a[2] = "design2@contoso.test"; return newId.ToString(); } });
                var metadata = Make<ITeamMetadataManager>(new() { ["GetMetadataIdByListTitle"] = _ => "list-1" }, out var metadataManager);
                var entry = Recorded();
                // These fields are set as the importer holds them once it has read history: the
                // metadata manager, the recorded entry and its parsed additional data.
                var importer = Importer(graph, configuration, new()
                {
                    ["_teamMetadataManagerSource"] = metadataManager, ["_directMigrationTeamMetadataEntry"] = entry,
                    ["_directMigrationTeamAdditionalData"] = DirectMigrationTeamAdditionalData.Parse(entry.TeamMetadataAdditionalData)
                });

                // The source group has a random id and no team, so the returned id can only come
                // from history or from creating a team.
                var group = importer.ProcessGroup(new InternalO365Group { GroupId = Guid.NewGuid(), Name = "Design", Members = [] });

                if (alive)
                {
                    // A live team keeps the recorded id and email and counts as found in history.
                    Assert.Equal((recordedId, true, "design@contoso.test"), (group.GroupId, group.GroupIdExistsInMigrationHistory, group.Email));
                    Assert.DoesNotContain(graph.Teams.Calls, c => c.Name == "CreateTeamInMigrationMode");
                    Assert.DoesNotContain(metadata.Calls, c => c.Name == "UpdateMetadata");
                    continue;
                }

                // A replaced team takes the new id and the email set through argument 2. It is not
                // counted as coming from history.
                Assert.Equal((newId, false, "design2@contoso.test"), (group.GroupId, group.GroupIdExistsInMigrationHistory, group.Email));
                // The recorded row now names the new team, not finalized, and is updated in place.
                var update = Assert.Single(metadata.Calls, c => c.Name == "UpdateMetadata");
                var row = Assert.Single((List<TeamMetadataEntry>)update.Args[1]);
                // Argument 0 is the list id from GetMetadataIdByListTitle. The row keeps
                // ListItemId 7, so the same list item is overwritten. Argument 2 must be true.
                Assert.Equal(("list-1", 7, newId.ToString(), true), ((string)update.Args[0], row.ListItemId, row.TeamMetadataDestinationId, (bool)update.Args[2]));
                var data = DirectMigrationTeamAdditionalData.Parse(row.TeamMetadataAdditionalData);
                // The new team starts unfinalized even though the recorded one was finalized.
                Assert.Equal((false, "design2@contoso.test"), (data.IsFinalized, data.TeamEmail));
            }
        }

        [Fact]
        public void Finalizing_a_direct_migration_completes_every_channel_before_the_team()
        {
            var teamId = Guid.NewGuid();
            // These are the channels the destination reports, which the finalizing step walks.
            var graph = new Graph(new(), new() { ["GetChannels"] = _ => new List<ChannelModel> { Channel("d-general", "General", primary: true), Channel("d-plans", "Plans") } });
            var configuration = new Configuration(false) { TeamsDirectMigration = true, FinalizeTeamsDirectMigration = true };
            Make<ITeamMetadataManager>(new() { ["GetMetadataIdByListTitle"] = _ => "list-1", ["GetMetadataItems"] = _ => new List<TeamMetadataEntry>() }, out var metadataManager);
            // channelsReversed maps the channel name key in the message args to a destination id,
            // so "Plans" resolves to "d-plans".
            var importer = Importer(graph, configuration, new()
            {
                ["_teamMetadataManagerSource"] = metadataManager, ["channelsReversed"] = new Dictionary<string, string> { ["Plans"] = "d-plans" },
                ["_internalO365Group"] = new InternalO365Group { GroupId = teamId, Members = [] }
            });

            // A single call that is both the end of Plans' export and the last channel, so it
            // completes the channel and then finalizes.
            importer.ProcessTeamChannelMessages(new MicrosoftTeamChannelMessageArgs
            {
                GroupId = teamId, ChannelDetails = new() { ["ChannelNameKey"] = "Plans" }, IsChannelExportComplete = true, IsLastChannelToProcess = true
            });

            // Argument 1 is taken as the channel id. CompleteTeamMigration has at most one
            // argument, so its entry ends with a trailing space.
            var completions = graph.Teams.Calls.Where(c => c.Name is "CompleteChannelMigration" or "CompleteTeamMigration").Select(c => c.Name + " " + (c.Args.Length > 1 ? c.Args[1] : "")).ToList();
            // Plans is completed on its own first, then every channel from GetChannels in order
            // (Plans a second time), and the team strictly last.
            Assert.Equal(["CompleteChannelMigration d-plans", "CompleteChannelMigration d-general", "CompleteChannelMigration d-plans", "CompleteTeamMigration "], completions);
        }
    }
}
