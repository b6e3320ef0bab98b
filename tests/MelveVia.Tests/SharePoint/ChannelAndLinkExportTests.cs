/*
 * Drives O365GroupExporterHelper's channel handling and Office365LinksParser's drive walk through
 * interface proxies made by DispatchProxy, whose answers are keyed by member name, with property
 * getters written as "get_X". Private members of the helper are reached by reflection: Set injects
 * the graph service and user configuration before Call invokes a method, so each call on the
 * helper sees those values. The Answering side of each proxy keeps the calls made on it, which the
 * link test reads back in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.O365Group;
using MelveVia.Migrate.Migration.SharePoint.OneDriveOnline;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using Xunit;
using Answering = MelveVia.Tests.SharePoint.TeamsTests.Answering;
using InternalO365Group = MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces.InternalO365Group;
using UserType = MelveVia.Migrate.Migration.Core.UserType;

namespace MelveVia.Tests.SharePoint
{
    // A team's channels on their way to Google spaces (a channel with no files site, whether the
    // team has a drive) and the Office 365 links run over the user's drives.
    public class ChannelAndLinkExportTests
    {
        /// <summary>
        /// Creates a proxy for interface T and returns the same object cast to Answering, so the
        /// test can read what was called. With no answers, an empty dictionary is set, so no member
        /// has a scripted result.
        /// </summary>
        private static (T Proxy, Answering Recorder) Fake<T>(Dictionary<string, Func<object[], object>> answers = null) where T : class
        {
            var proxy = DispatchProxy.Create<T, Answering>();
            var recorder = (Answering)(object)proxy;
            recorder.Answers = answers ?? new();
            return (proxy, recorder);
        }

        /// <summary>
        /// Writes a non-public instance field declared on O365GroupExporterHelper. The
        /// null-forgiving operator means a field that is not found surfaces as a
        /// NullReferenceException.
        /// </summary>
        private static void Set(object target, string field, object value) =>
            typeof(O365GroupExporterHelper).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(target, value);

        /// <summary>
        /// Invokes a non-public instance method by name. GetMethod without parameter types throws
        /// AmbiguousMatchException if the name is overloaded, and an exception from the method
        /// arrives wrapped in TargetInvocationException.
        /// </summary>
        private static object Call(object target, string method, params object[] args) =>
            typeof(O365GroupExporterHelper).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(target, args);

        [Fact]
        public void A_private_channel_without_a_files_site_is_migrated_without_a_files_record_and_a_team_without_a_files_folder_has_no_drive()
        {
            // Every channel files lookup returns an empty DriveItem, which carries no URL or id;
            // the General channel's export below runs into this.
            var (teams, _) = Fake<ITeamsService>(new() { ["GetChannelFileSystemInfo"] = _ => new DriveItem() });
            var (graph, _) = Fake<IGraphService>(new() { ["get_Teams"] = _ => teams });
            var helper = new O365GroupExporterHelper(new Configuration(false) { ExchangeWsAdminNameExport = "admin@contoso.test", ExchangeWsDomainNameExport = "contoso.test" });
            Set(helper, "_graphService", graph);
            Set(helper, "_userConfiguration", new UserConfiguration { ImportName = "team@fabrikam.test", ExportObjectType = UserType.MicrosoftTeam, ObjectType = UserType.GoogleSpace, ProcessDocuments = true });
            var group = new InternalO365Group { GroupId = Guid.NewGuid(), SharePointUrl = "https://contoso.sharepoint.test/sites/team" };
            var privateChannel = new ChannelModel { Id = "c2", DisplayName = "Board", MembershipType = "private" };

            // Storing a record would need the user's database: no record, and the channel goes on.
            var args = new object[] { group, privateChannel, true, null };
            Assert.True((bool)Call(helper, "ProcessGroupMemberAndChannels", args));
            // The channel's display name comes back through that slot.
            Assert.Equal("Board", args[3]);

            // The files folder has no address: the team has no drive, and no files export starts.
            Call(helper, "ProcessSpaceChannelExport", group, "General", false, new ChannelModel { Id = "c1", DisplayName = "General", IsPrimary = true });
            Assert.False(helper.CanCreateDrive);
        }

        [Fact]
        public void The_links_run_hands_each_office_file_under_its_migrated_id_and_counts_a_drive_it_cannot_read()
        {
            // A 403 thrown for every drive other than d1 models a drive the account may not read.
            var denied = new ApiException("denied") { ResponseStatusCode = 403 };
            // Drive d1 yields two items: i1 with a ListItemUniqueId and i2 with no SharepointIds,
            // so only i1 is expected at the monitor.
            var (drives, _) = Fake<IDrivesService>(new()
            {
                ["EnumerateOfficeFiles"] = a => (string)a[0] == "d1"
                    ? new[] { new DriveItem { Id = "i1", Size = 7, SharepointIds = new SharepointIds { ListItemUniqueId = "u1" } }, new DriveItem { Id = "i2" } }
                    : throw denied,
            });
            var (graph, _) = Fake<IGraphService>(new() { ["get_Drives"] = _ => drives });
            var (monitor, monitorCalls) = Fake<IImportMonitor>();
            var (statistics, statisticsCalls) = Fake<IUserStatistics>();
            var user = new UserConfiguration { ImportName = "alice", ExportName = "alice@contoso.test" };

            // Drive d2 comes first, so the denied drive is hit before d1, and the run must carry
            // on to d1 for the u1 assertion to hold.
            using (var parser = new Office365LinksParser(new Configuration(false), user, statistics, monitor, graph, () => new[] { "d2", "d1" }))
            {
                parser.ExportDocuments();
            }

            // Each CheckImport call is reduced to its id, size and message type; argument 2 is not
            // checked.
            var handed = monitorCalls.Calls.Where(c => c.Name == "CheckImport").Select(c => ((string)c.Args[0], (long)c.Args[1], (MessageType)c.Args[3])).ToList();
            // The id is the unique id u1 joined to the import name alice with an underscore, and 7
            // is the DriveItem's Size.
            Assert.Equal(new[] { ("u1_alice", 7L, MessageType.DriveFiles) }, handed);
            // The monitor's final call is ProcessStoredIds, after the drives have been walked.
            Assert.Equal("ProcessStoredIds", monitorCalls.Calls.Last().Name);
            // The LinkParserExportFailure setter receives 1 for the one denied drive.
            Assert.Contains(statisticsCalls.Calls, c => c.Name == "set_LinkParserExportFailure" && (int)c.Args[0] == 1);
        }
    }
}
