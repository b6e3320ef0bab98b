/*
 * Exports a Microsoft 365 group through the Graph service so that the import monitor can recreate
 * it, along with its members and, for teams, its channels. ProcessGroup stores the monitor, the
 * user configuration and the statistics in fields, then calls ProcessExportGroup. That method uses
 * the object type and flags to choose a path: return at once, save the group result and export its
 * members, process the team's channels, or pass the group on to the import monitor. The private
 * methods read those fields, so ProcessGroup must run first. Two hash sets persist across calls on
 * one instance and stop the same channel or space-member item from being recorded twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Groups;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Service;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.Common.Models;
using Microsoft.Graph.Models;
using Newtonsoft.Json;
using NLog;
using ChannelMembershipType = Microsoft.Graph.Models.ChannelMembershipType;
using GraphConfigurationResolver = global::MelveVia.Migrate.Migration.Microsoft.GraphConfigurationResolver;
using IGraphService = global::MelveVia.Migrate.Migration.Microsoft.Interfaces.IGraphService;
using UserType = global::MelveVia.Migrate.Migration.Core.UserType;
using O365GroupHelper = global::MelveVia.Migrate.Migration.SharePoint.Common.O365GroupHelper;
using IO365GroupsExporterHelper = global::MelveVia.Migrate.Migration.Microsoft.Interfaces.IO365GroupsExporterHelper;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group
{
    public partial class O365GroupExporterHelper : BaseGroupExporterHelper, IO365GroupsExporterHelper
    {
        /// <summary>
        /// Logger named after the full type name, so log filtering can target this helper alone.
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger(typeof(O365GroupExporterHelper).FullName);
        /// <summary>
        /// Built once in the constructor with Direction.Export; every group, team and user lookup
        /// below goes through it.
        /// </summary>
        private readonly IGraphService _graphService;
        /// <summary>
        /// Stays Guid.Empty until ProcessExportGroup finds the group, then holds its Graph id for
        /// the GroupId property.
        /// </summary>
        private Guid _groupId;

        /// <summary>
        /// Item ids already handled by ProcessSpaceMember, which includes the channel display name,
        /// so each member and channel pair is saved at most once per instance.
        /// </summary>
        private readonly HashSet<string> _groupMembersOrGuestsIds = new HashSet<string>();
        /// <summary>
        /// Channel ids whose export result has been handled; ProcessChannelsOfAGroup checks it to
        /// skip saving results and doing space work twice for one channel.
        /// </summary>
        private readonly HashSet<string> _exportedChannelsOrPrivateChannels = new HashSet<string>();

        /// <summary>
        /// Assigned by ProcessGroup and used at the end of ProcessExportGroup to hand over the
        /// exported group.
        /// </summary>
        private IImportMonitor _importMonitor;
        private UserConfiguration _userConfiguration;
        /// <summary>
        /// Statistics sink for status updates and item results; CacheFetchingProgressCallback
        /// tolerates it being null.
        /// </summary>
        private IUserStatistics _exportManager;
        /// <summary>
        /// Filled lazily on the first call to GetFailedItemManager.
        /// </summary>
        private IFailedItemManager _failedItemManager;
        /// <summary>
        /// Root SharePoint URL of the group, written by ProcessExportGroup and by ExportGroupUrl
        /// through SetMicrosoftTeamUrl.
        /// </summary>
        private string _unifiedGroupMicrosoftTeamUrl;
        private bool? _canCreateDrive; // Used to track if can create drive for this group
        public O365GroupExporterHelper(Configuration configuration) : base(configuration)
        {
            _graphService = new GraphService(new GraphConfigurationResolver(_configuration, Direction.Export));
        }

        public Guid GroupId => _groupId;

        public string UnifiedGroupMicrosoftTeamUrl => _unifiedGroupMicrosoftTeamUrl;

        private void SetMicrosoftTeamUrl(string url)
        {
            _unifiedGroupMicrosoftTeamUrl = url;
        }

        public bool? CanCreateDrive => _canCreateDrive;

        private void SetCanCreateDrive(bool? value)
        {
            _canCreateDrive = value;
        }

        /// <summary>
        /// Looks the group up by email inside ExchangeWsDomainNameExport; any error is logged with
        /// the name and rethrown with `throw;`, so the original stack trace is kept.
        /// </summary>
        public override InternalSystemGroup GetGroup(string groupName)
        {
            try
            {
                return _graphService.Groups.GetInternalGroupByEmail(groupName, _configuration.ExchangeWsDomainNameExport);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Get Group {0}Details Failed", groupName);
                throw;
            }
        }

        /// <summary>
        /// Lists groups in the export domain and passes the optional cancellation token through;
        /// errors are logged and rethrown unchanged.
        /// </summary>
        public override IEnumerable<InternalSystemGroup> GetGroups(CancellationToken? cancellationToken = null)
        {
            try
            {
                return _graphService.Groups.GetGroups(_configuration.ExchangeWsDomainNameExport, cancellationToken);
            }
            catch (Exception e)
            {
                _logger.Error(e, "GetGroups Failed");
                throw;
            }
        }

        /// <summary>
        /// Entry point for one export: a null argument throws ArgumentNullException, and the fields
        /// it sets are what ProcessExportGroup and its helpers read.
        /// </summary>
        public void ProcessGroup(IUserStatistics userStatistics, UserConfiguration userConfiguration, IImportMonitor importMonitor)
        {
            _importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
            _userConfiguration = userConfiguration ?? throw new ArgumentNullException(nameof(userConfiguration));
            _exportManager = userStatistics ?? throw new ArgumentNullException(nameof(userStatistics));

            ProcessExportGroup();
        }

        /// <summary>
        /// Uses the domain the caller supplies rather than the configured export domain;
        /// IsValidGroup judges the lookup result for the given name.
        /// </summary>
        public void TestConnectionGetGroupDetails(string groupName, string domain)
        {
            var group = _graphService.Groups.GetInternalGroupByEmail(groupName, domain);
            O365GroupHelper.IsValidGroup(group, groupName);
        }

        /// <summary>
        /// Builds the member list for the group and, while `export` is true, saves one history
        /// result per member. For a Google Workspace target, owners and members are fetched
        /// separately. Members are then filtered against owners and the owners appended, so each
        /// person appears once. Example: members {a, b} and owners {b} give [a, b-as-owner]. Other
        /// targets use one combined owner-and-member call. Either fetch may return null; that part
        /// is logged and left out.
        /// </summary>
        private List<InternalSystemGroupMember> GroupMembersExport(Guid unifiedGroupId, bool export)
        {
            InternalSystemGroupMember userMember;
            var groupMembers = new List<InternalSystemGroupMember>();
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkspace)
            {
                var ownerMembers = _graphService.Groups.GetGroupsOwners(unifiedGroupId);
                var members = _graphService.Groups.GetGroupMembers(unifiedGroupId);
                if (members != null)
                {
                    // Keeps a member only if no owner has the same MemberId; a null owner list
                    // keeps every member.
                    members = members.Where(s => ownerMembers == null || ownerMembers.All(item => item.MemberId != s.MemberId)).ToList();
                    groupMembers.AddRange(members);
                }
                else
                {
                    _logger.Debug("GroupMembersExport members return null {0}", unifiedGroupId);
                }

                if (ownerMembers != null)
                {
                    groupMembers.AddRange(ownerMembers);
                }
                else
                {
                    _logger.Debug("GroupMembersExport ownerMembers returns null {0}", unifiedGroupId);
                }
            }
            else
            {
                var members = _graphService.Groups.GetGroupOwnerMembers(unifiedGroupId);
                if (members != null)
                {
                    groupMembers.AddRange(members);
                }
                else
                {
                    _logger.Debug("GroupMembersExport ownersAndMembers returns null {0}", unifiedGroupId);
                }
            }

            _logger.Trace("GroupMembersExport found {0} members", groupMembers.Count);
            // Each member is domain-rewritten, has its type normalised and then gets a history
            // check; the objects are changed in place, so the returned list holds the rewritten
            // values.
            for (var k = 0; k < groupMembers.Count; k++)
            {
                userMember = groupMembers[k];

                _logger.Trace(userMember.ToString());
                var memberId = userMember.MemberId;

                // The id is passed by reference so the replacer can rewrite it, then written back
                // onto the member so later lookups and the import side see the export-domain form.
                DomainReplacer.ReplaceDomainAddreses(ref memberId, DomainReplacementType.ExportDomain, _configuration);

                userMember.MemberId = memberId;
                _logger.Trace(userMember.ToString());
                // Only non-Teams targets get normalised types: "guest" becomes "user" and is then
                // upper-cased, so "guest" gives "USER" and "owner" gives "OWNER". The comparison
                // is case-sensitive, so "Guest" only becomes "GUEST".
                if (_configuration.MigrationPlatformImport != MigrationPlatformImport.Teams)
                {
                    if ("guest".Equals(userMember.MemberType))
                    {
                        userMember.MemberType = "user";
                    }

                    userMember.MemberType = userMember.MemberType.ToUpper();
                }

                // Checked once per member after normalisation, so a stop request aborts part-way
                // through the list by throwing.
                if (Core.Controller.Stop)
                {
                    throw new SharePointExporterException("Stopping Process");
                }

                // For a Team-to-Space migration, members are still rewritten and returned, but no
                // history lookup or result is saved here.
                if (_userConfiguration.IsMicrosoftTeamToSpace())
                {
                    continue;
                }

                // The key combines group id, rewritten member id, type and status, so the same
                // member in a different role gets its own history entry.
                var itemId = GroupHelper.GetGroupMemberItemId(unifiedGroupId.ToString(), memberId, userMember.MemberType, userMember.MemberStatus);
                try
                {
                    // The history lookup runs even when `export` is false, but the
                    // already-migrated branch is taken only when `export` is true; with false, no
                    // result is saved at all.
                    if (DIProvider
                            .Resolve<IMigrationHistoryWorkerManager>()
                            .HadHistoryResult(_configuration, _userConfiguration.ImportName, itemId) && export)
                    {
                        ItemResultExport.SaveAlreadyMigratedResult(_configuration, _exportManager, itemId, _userConfiguration.ImportName,
                            MessageType.GroupMember);
                        _logger.Trace("{0} already existed on group {1}", memberId, unifiedGroupId);
                        continue;
                    }

                    if (export)
                    {
                        ItemResultExport.SaveGroupMemberExportResult(_configuration, _exportManager, itemId, _userConfiguration.ImportName,
                            "Migration OK");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "GetItemItemResult Failed");
                    if (export)
                    {
                        ItemResultExport.SaveGroupMemberExportResult(_configuration, _exportManager, itemId, _userConfiguration.ImportName,
                            "Migration OK", ex, ItemResult.RESULT_FAILURE);
                    }
                }
            }
            // Returns every member, including those whose result was skipped as already migrated.
            return groupMembers;
        }

        /// <summary>
        /// Walks the team's channels and records each one's export result. Shared channels are
        /// skipped. Private-type channels are skipped under direct migration, and also for
        /// non-Teams targets unless the migration is Team-to-Space. Private channels that remain
        /// get the admin added as owner and their members loaded before
        /// ProcessGroupMemberAndChannels decides the channel's fate. A failure inside one channel
        /// is saved as a failed result and does not stop the others.
        /// </summary>
        private void ProcessChannelsOfAGroup(InternalO365Group group, bool exportGroupMembers)
        {
            if (group == null)
            {
                _logger.Warn("This site doesn't have Team enabled {0}", _userConfiguration.ExportName);
                // A null group throws before any status update, with a message asking to exclude
                // the site.
                throw new SharePointExporterException("This site doesn't have Team enabled" + _userConfiguration.ExportName + ". Exclude this site from migration");
            }

            var sharedChannels = new List<ChannelModel>();
            _exportManager.UpdateStatus("Processing Channels", MigrationState.Processing);
            var channels = _graphService.Teams.GetChannels(group.GroupId);
            // Channel order is changed only for Team-to-Space, before any channel is processed.
            if (_userConfiguration.IsMicrosoftTeamToSpace())
            {
                channels = MicrosoftTeamGoogleSpaceHelper.OrderChannels(channels);
            }

            // Local to this call: it dedupes space exports by the display name that
            // ProcessGroupMemberAndChannels returns, not by channel id.
            HashSet<string> exportedTeams = new HashSet<string>();
            foreach (var channel in channels)
            {
                try
                {
                    // Case-insensitive, so "shared", "Shared" and "SHARED" are all skipped before
                    // the private-channel checks.
                    if ("SHARED".Equals(channel.MembershipType, StringComparison.OrdinalIgnoreCase))
                    {
                        _logger.Warn("Shared Channel {0}. {1} is not supported from Microsoft Graph API and won't be migrated. Membership {2}", channel.Id, channel.DisplayName, channel.MembershipType);
                        continue;
                    }

                    _logger.Debug("Channel {0}. {1}. Membership {2}", channel.Id, channel.DisplayName, channel.MembershipType);
                    var isPrivateChannel = O365GroupHelper.IsSharedOrPrivateChannel(channel.MembershipType);
                    if (isPrivateChannel && _configuration.TeamsDirectMigration)
                    {
                        _logger.Debug("Channel {0}. {1}. Membership {2} During Direct Channel Migration, Private and Shared Channels are process through Admin role", channel.DisplayName, channel.Id, channel.MembershipType);

                        continue;
                    }

                    // Example: a private channel with a Google Workspace target and no
                    // Team-to-Space is skipped with a warning; the same channel under
                    // Team-to-Space carries on.
                    if ((isPrivateChannel && _configuration.MigrationPlatformImport != MigrationPlatformImport.Teams) && !_userConfiguration.IsMicrosoftTeamToSpace())
                    {
                        _logger.Warn("{0} {1} only will be supported if the migration Platform is Teams", channel.Id, channel.DisplayName);
                        continue;
                    }


                    if (isPrivateChannel)
                    {
                        // The admin is converted to a channel member with the "owner" role using
                        // the user cache, which ProcessExportGroup initialises first. Each
                        // resulting entry is added to the channel before the member list is read.
                        var groupMembersHasAdmin = O365GroupHelper.ConvertAdminToMemberId(_configuration.ExchangeWsAdminNameExport,
                            new List<string>() { "owner" }, _graphService.Users.AllUsers);
                        if (groupMembersHasAdmin is { Count: > 0 })
                        {
                            groupMembersHasAdmin.ForEach(channelMember =>
                            {
                                _graphService.Teams.UpdateChannelMember(@group.GroupId, channel.Id, channelMember);
                            });
                        }

                        // Channels whose type maps to Shared use GetAllChannelMembers; all others
                        // use GetChannelMembers.
                        var members = O365GroupHelper.GetChannelType(channel.MembershipType) == ChannelMembershipType.Shared ?
                            _graphService.Teams.GetAllChannelMembers(@group.GroupId, channel.Id) :
                            _graphService.Teams.GetChannelMembers(@group.GroupId, channel.Id);
                        if (members != null)
                        {
                            var validMembers = new List<ChannelMemberModel>();
                            // Members without an email are dropped, and the others have their
                            // email domain-rewritten; the result replaces ChannelMembers. When the
                            // member call returns null, ChannelMembers keeps its existing value.
                            foreach (var channelUser in members.Where(s => !string.IsNullOrEmpty(s.Email)))
                            {
                                var email = channelUser.Email;
                                DomainReplacer.ReplaceDomainAddreses(ref email, DomainReplacementType.ExportDomain, _configuration);
                                channelUser.Email = email;
                                validMembers.Add(channelUser);
                            }

                            channel.ChannelMembers = validMembers;
                        }
                        else
                        {
                            _logger.Debug("{0} {1} {2}. Do not have Members as PrivateChannel", group.GroupId, channel.Id, channel.DisplayName);
                        }
                    }

                    // The channel joins the team's channel list even when the call returns false.
                    // The false case then throws, so the catch below saves it as a failed item.
                    var isChannelToBeMigrated = ProcessGroupMemberAndChannels(group, channel, isPrivateChannel, out var displayName);
                    sharedChannels.Add(channel);
                    if (!isChannelToBeMigrated)
                    {
                        throw new MicrosoftGroupTeamException("ProcessChannelMembers return false " + channel.DisplayName);
                    }

                    // A channel seen earlier on this instance skips its result, space-member
                    // processing and space export, though its members were reloaded above.
                    if (_exportedChannelsOrPrivateChannels.Contains(channel.Id))
                    {
                        continue;
                    }

                    // An "Export original OK" result is saved for every object type except Channel
                    // and GoogleSharedDrive, but the id is marked as handled in all cases.
                    if (_userConfiguration.ObjectType != UserType.Channel && _userConfiguration.ObjectType != UserType.GoogleSharedDrive)
                    {
                        ItemResultExport.SaveOtherExportResult(_configuration, _exportManager, channel.Id, _userConfiguration.ImportName, $"Export original OK {channel.DisplayName}");
                    }

                    _exportedChannelsOrPrivateChannels.Add(channel.Id);
                    // Per-channel space membership is recorded only in Google Spaces finalize mode
                    // for a GoogleSpace object.
                    if (_configuration.GoogleSpacesFinalizeImportModeMigration && _userConfiguration.ObjectType == UserType.GoogleSpace)
                    {
                        ProcessSpaceChannelMembers(group, channel);
                    }

                    if (!_userConfiguration.IsMicrosoftTeamToSpace())
                    {
                        continue;
                    }
                    // Example: two channels that both resolve to display name "General" lead to
                    // only the first being exported as a space.
                    if (exportedTeams.Contains(displayName))
                    {
                        continue;
                    }
                    ProcessSpaceChannelExport(group, displayName, isPrivateChannel, channel);
                    exportedTeams.Add(displayName);
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "{0}", e.Message);
                    ItemResultExport.SaveOtherExportResult(_configuration, _exportManager, channel.Id, _userConfiguration.ImportName, "Export FAIL " + e.Message, e, ItemResult.RESULT_FAILURE);
                }
            }

            TeamModel team;
            // The caller passes its exportTeams flag here. When it is false, the Graph team is
            // converted and stored on group.Team; otherwise an empty TeamModel is created.
            if (!exportGroupMembers)
            {
                var teamResult = _graphService.Teams.GetTeam(group.GroupId);
                team = ConvertTeamModel(group, teamResult);
                group.Team = team;
            }
            else
            {
                team = new TeamModel();
            }

            // The channel list is copied, so later changes to the local list do not affect the
            // team.
            team.Channels = new List<ChannelModel>(sharedChannels);
        }

        /// <summary>
        /// Records space membership for one channel. An empty channel member list means every group
        /// member belongs; otherwise only group members whose MemberId matches a channel member's
        /// email, ignoring case, are recorded. Example: channel members {x@d, y@d} and group
        /// members {X@d, z@d} record only X@d. Channel members not found in the group are skipped
        /// silently.
        /// </summary>
        private void ProcessSpaceChannelMembers(InternalO365Group group, ChannelModel channel)
        {
            if (channel.ChannelMembers.Count == 0)
            {
                foreach (var member in group.Members)
                {
                    ProcessSpaceMember(member, group, channel.DisplayName);
                }

                return;
            }

            foreach (var permission in channel.ChannelMembers)
            {
                var member = group.Members.FirstOrDefault(s =>
                    string.Equals(s.MemberId, permission.Email, StringComparison.OrdinalIgnoreCase));
                if (member == null)
                {
                    continue;
                }

                ProcessSpaceMember(member, group, channel.DisplayName);
            }
        }

        /// <summary>
        /// Saves one history result for a member within a channel. The item id appends "/" and the
        /// channel display name to the rewritten member id, so one person gets a separate record
        /// per channel name. Ids already in _groupMembersOrGuestsIds return at once. An
        /// already-migrated hit returns before the id is added, so a repeat call repeats the
        /// history lookup.
        /// </summary>
        private void ProcessSpaceMember(InternalSystemGroupMember userMember, InternalO365Group group, string displayName)
        {
            var memberId = userMember.MemberId;
            // Rewrites the member object in place, so the group's member list keeps the
            // export-domain id after this call.
            DomainReplacer.ReplaceDomainAddreses(ref memberId, DomainReplacementType.ExportDomain, _configuration);
            userMember.MemberId = memberId;
            var itemId = GroupHelper.GetGroupMemberItemId(group.Id, memberId + "/" + displayName, userMember.MemberType, userMember.MemberStatus);
            if (_groupMembersOrGuestsIds.Contains(itemId))
            {
                return;
            }
            try
            {
                if (DIProvider
                        .Resolve<IMigrationHistoryWorkerManager>()
                        .HadHistoryResult(_configuration, _userConfiguration.ImportName, itemId))
                {
                    ItemResultExport.SaveAlreadyMigratedResult(_configuration, _exportManager, itemId, _userConfiguration.ImportName,
                        MessageType.GroupMember);
                    _logger.Trace("{0} already existed on group {1}", memberId, group.GroupId);
                    return;
                }

                ItemResultExport.SaveGroupMemberExportResult(_configuration, _exportManager, itemId, _userConfiguration.ImportName,
                    "Migration OK");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetItemItemResult Failed");
                ItemResultExport.SaveGroupMemberExportResult(_configuration, _exportManager, itemId, _userConfiguration.ImportName,
                    "Migration OK", ex, ItemResult.RESULT_FAILURE);
            }

            _groupMembersOrGuestsIds.Add(itemId);
        }

        /// <summary>
        /// Maps a Graph team to the team model, or returns null for a null team. The user
        /// configuration's FamilyName becomes Description and GivenName becomes DisplayName. Only
        /// when the team has additional data do blank values fall back to the team's DisplayName
        /// and Description. The fun, guest, member and messaging settings are copied field by
        /// field. The Giphy rating enum becomes its string name, or null. Visibility comes from the
        /// group, not the team.
        /// </summary>
        private TeamModel ConvertTeamModel(InternalO365Group group, global::Microsoft.Graph.Models.Team team)
        {
            if (team == null)
            {
                return null;
            }

            var familyName = _userConfiguration.FamilyName;
            var givenName = _userConfiguration.GivenName;
            if (team.AdditionalData.Any())
            {
                if (string.IsNullOrEmpty(givenName))
                {
                    givenName = team.DisplayName;
                }

                if (string.IsNullOrEmpty(familyName))
                {
                    familyName = team.Description;
                }
            }

            var teamModel = new TeamModel()
            {
                Description = familyName,
                DisplayName = givenName,
            };
            teamModel.FunSettings = new FunSettingsModel()
            {
                AllowCustomMemes = team.FunSettings.AllowCustomMemes,
                AllowGiphy = team.FunSettings.AllowGiphy,
                AllowStickersAndMemes = team.FunSettings.AllowStickersAndMemes,
                GiphyContentRating = team.FunSettings.GiphyContentRating?.ToString()
            };

            teamModel.GuestSettings = new GuestSettingsModel()
            {
                AllowCreateUpdateChannels = team.GuestSettings.AllowCreateUpdateChannels,
                AllowDeleteChannels = team.GuestSettings.AllowDeleteChannels
            };

            teamModel.MemberSettings = new MemberSettingsModel()
            {
                AllowAddRemoveApps = team.MemberSettings.AllowAddRemoveApps,
                AllowCreateUpdateChannels = team.MemberSettings.AllowCreateUpdateChannels,
                AllowCreateUpdateRemoveConnectors = team.MemberSettings.AllowCreateUpdateRemoveConnectors,
                AllowCreateUpdateRemoveTabs = team.MemberSettings.AllowCreateUpdateRemoveTabs,
                AllowDeleteChannels = team.MemberSettings.AllowDeleteChannels,
            };

            teamModel.MessagingSettings = new MessagingSettingsModel()
            {
                AllowChannelMentions = team.MessagingSettings.AllowChannelMentions,
                AllowOwnerDeleteMessages = team.MessagingSettings.AllowOwnerDeleteMessages,
                AllowTeamMentions = team.MessagingSettings.AllowTeamMentions,
                AllowUserDeleteMessages = team.MessagingSettings.AllowUserDeleteMessages,
                AllowUserEditMessages = team.MessagingSettings.AllowUserEditMessages
            };

            teamModel.Visibility = group.Visibility;

            return teamModel;
        }

        /// <summary>
        /// Drives one group export. It returns early for mail and calendar runs. Otherwise it loads
        /// the user cache and the admin's owned objects, then finds the group by email. For plain
        /// group exports it saves the group result, exports members and checks the admin. It then
        /// either hands the group to the import monitor or, for teams, processes channels. Errors
        /// are logged unless a stop was requested, and always rethrown.
        /// </summary>
        private void ProcessExportGroup()
        {
            try
            {
                var groupMembersOwnedObjects = new List<string>();
                // Mail and calendar runs need no group export, so nothing else, not even the user
                // cache, is loaded.
                if (CheckIfProcessMailCalendarFlagsMigration())
                {
                    _logger.Debug("Processing mail {0} and calendar {1} - doesn't need to export the group before.",
                        _userConfiguration.ProcessMail, _userConfiguration.ProcessCalendar);
                    return;
                }

                var exportTeams = ShouldExportTeams();
                var exportChannels = ShouldProcessChannels();
                // Loads the user cache before anything reads AllUsers, both below and in
                // ProcessChannelsOfAGroup; progress goes to CacheFetchingProgressCallback.
                _graphService.Users.InitialiseUsersCache(_userConfiguration.ImportName, CacheFetchingProgressCallback);

                try
                {
                    // If the admin is missing from the cache or the lookup fails, the owned-object
                    // list stays empty and IsOwnedObject below is false; a failure here is only
                    // logged.
                    if (_graphService.Users.AllUsers != null &&
                        _graphService.Users.AllUsers.ContainsKey(_configuration.ExchangeWsAdminNameExport))
                    {
                        groupMembersOwnedObjects = _graphService.Users.GetCachedUserOwnedObjects(
                            _graphService.Users.AllUsers[_configuration.ExchangeWsAdminNameExport].UniqueId, Direction.Export);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Cannot get users owned objects from cache for Admin {0}",
                        _configuration.ExchangeWsAdminNameExport);
                }

                _logger.Debug("Processing exportTeams {0} and exportChannels {1}", exportTeams, exportChannels);
                _exportManager.UpdateStatus("Processing group", MigrationState.Processing);
                var exportGroupName = _userConfiguration.ExportName;
                _logger.Debug("Get group name {0}", exportGroupName);
                var group = _graphService.Groups.GetInternalGroupByEmail(exportGroupName, _configuration.ExchangeWsDomainNameExport);

                // An unknown group ends the export with an exception, which the outer catch logs
                // and rethrows.
                if (group == null)
                {
                    _logger.Debug("Get group null {0}", exportGroupName);
                    throw new SharePointExporterException("Get group null" + exportGroupName);
                }

                _logger.Debug("GroupEmail {0} GroupID {1}", exportGroupName, group.GroupId);
                _groupId = group.GroupId;
                // Neither teams nor channels being exported means a plain group export: group
                // result, members and admin ownership check.
                if (!exportTeams && !exportChannels)
                {
                    if (!_userConfiguration.IsMicrosoftTeamToSpace())
                    {
                        var importId = _userConfiguration.ImportName;
                        // Reads ImportId from the fetched group before it is replaced with the
                        // import name further down, so the history key reflects the source group.
                        var itemId = GroupHelper.GetGroupItemId(group.ImportId, _userConfiguration.ExportObjectType.ToString("G"));
                        if (DIProvider
                                .Resolve<IMigrationHistoryWorkerManager>()
                                .HadHistoryResult(_configuration, importId, itemId))
                        {
                            ItemResultExport.SaveGenericResult(_exportManager, new ItemResultExport(_configuration, importId), itemId, importId, MessageType.Group,
                                "OriginalMigrationSuccess", null, ItemResult.RESULT_SUCCESS_EXISTS);
                            // An existing history entry is saved as RESULT_SUCCESS_EXISTS and
                            // counted directly in GroupExportSuccess.
                            _exportManager.GroupExportSuccess++;
                            _logger.Trace("Group {0} already existed in external domain", @group.Email);
                        }
                        else
                        {
                            ItemResultExport.SaveGroupExportResult(_configuration, _exportManager, itemId, importId, "Migration OK");
                        }
                    }

                    //Export members
                    if (O365GroupHelper.ShouldExportGroupMembers(_configuration.TeamsDirectMigration, 
                            _configuration.FinalizeTeamsDirectMigration))
                    {
                        // Only a GoogleSpace object in finalize mode gives false: members are
                        // still collected, but no member results are saved.
                        bool exportGroupMembers = _userConfiguration.ObjectType != UserType.GoogleSpace || !_configuration.GoogleSpacesFinalizeImportModeMigration;
                        group.Members = GroupMembersExport(group.GroupId, exportGroupMembers);
                    }
                    else
                    {
                        // When members are not exported, the list is empty rather than null, so
                        // later code can iterate it.
                        group.Members = [];
                    }

                    // The name and description are taken from the user configuration, overwriting
                    // what the lookup returned.
                    group.Name = _userConfiguration.GivenName;
                    group.Description = _userConfiguration.FamilyName;
                    group.ImportId = _userConfiguration.ImportName;

                    // IsOwnedObject tells the helper whether the admin already owns the group,
                    // using the list fetched above.
                    O365GroupHelper.CheckAddAdminOwnerMemberGroup(new CheckAddAdminOwnerMemberGroupArgs()
                    {
                        IsExport = true,
                        AdminEmail = _configuration.ExchangeWsAdminNameExport,
                        GraphService = _graphService,
                        GroupId = group.GroupId,
                        IsOwnedObject = groupMembersOwnedObjects.Contains(group.GroupId.ToString())
                    });
                }

                // Microsoft-group-to-Google-group migrations are handed over straight after the
                // member step, before any SharePoint URL or channel work.
                if (PlatformHelper.IsMicrosoftGroupToGoogleGroup(_configuration.MigrationPlatformImport, _userConfiguration.ExportObjectType, _userConfiguration.ObjectType))
                {
                    _importMonitor.ProcessGroup(group, _exportManager);
                    return;
                }

                // Stored on the group and in the public URL property, so callers can read it after
                // ProcessGroup returns.
                group.SharePointUrl = _graphService.Groups.GetO365GroupSharePointUrl(group.GroupId);
                SetMicrosoftTeamUrl(group.SharePointUrl);

                // Channels are processed only when exporting a Microsoft Team, and the exportTeams
                // flag is passed on as that method's exportGroupMembers argument.
                if (_userConfiguration.ExportObjectType == UserType.MicrosoftTeam)
                {
                    ProcessChannelsOfAGroup(group, exportTeams);
                }

                // Teams and channels runs stop here, so the import monitor is called only on the
                // plain group path.
                if (exportTeams || exportChannels)
                {
                    if (exportChannels)
                    {
                        _logger.Debug("{0}. Channels {1}", exportGroupName, UnifiedGroupMicrosoftTeamUrl);
                    }

                    if (exportTeams)
                    {
                        _logger.Debug("{0} Processing Teams is active", exportGroupName);
                    }

                    return;
                }

                // Fetches the full group only to read the two flags, treating a missing value as
                // false.
                var returnFullUnifiedGroup = _graphService.Groups.GetUnifiedGroupById(group.GroupId);
                group.AllowExternalSenders = returnFullUnifiedGroup.AllowExternalSenders ?? false;
                group.AutoSubscribeNewMembers = returnFullUnifiedGroup.AutoSubscribeNewMembers ?? false;

                // Runs after members and flags are set and before the group is passed to the
                // import monitor.
                O365GroupHelper.CheckRemoveAdmin(true, group.GroupId, group.Members);

                _importMonitor.ProcessGroup(group, _exportManager);
            }
            catch (Exception e)
            {
                if (!Core.Controller.Stop)
                {
                    _logger.Error(e, "GroupMigration - ProcessExportGroup Failed");
                }

                throw;
            }
        }

        /// <summary>
        /// Resolves only the group's SharePoint URL. It sets _userConfiguration and the URL field
        /// but leaves _groupId, the monitor and the statistics untouched, so it can run without
        /// ProcessGroup.
        /// </summary>
        public void ExportGroupUrl(UserConfiguration userConfiguration)
        {
            _userConfiguration = userConfiguration ?? throw new ArgumentNullException(nameof(userConfiguration));
            _logger.Debug("ExportGroupUrl");
            var exportGroup = _userConfiguration.ExportName;
            _logger.Debug("Get group name {0}", exportGroup);
            var group = _graphService.Groups.GetInternalGroupByEmail(exportGroup, _configuration.ExchangeWsDomainNameExport);

            if (group == null)
            {
                _logger.Debug("ExportGroupUrl {0} returned null", exportGroup);
                throw new SharePointExporterException("Get group null" + _userConfiguration.ExportName);
            }

            _logger.Debug("GroupID {0}", group.GroupId);
            var groupRootWebUrl = _graphService.Groups.GetO365GroupSharePointUrl(group.GroupId);
            SetMicrosoftTeamUrl(groupRootWebUrl);
            _logger.Debug("GroupRootWebUrl {0}", _unifiedGroupMicrosoftTeamUrl);
        }

        /// <summary>
        /// True only for Channel, O365Group or Team objects that have ProcessChannels set.
        /// </summary>
        private bool ShouldExportTeams()
        {
            return (_userConfiguration.ObjectType == UserType.Channel ||
                    _userConfiguration.ObjectType == UserType.O365Group ||
                    _userConfiguration.ObjectType == UserType.Team) &&
                   _userConfiguration.ProcessChannels;
        }

        /// <summary>
        /// Same object types as ShouldExportTeams, but gated on ProcessDocuments.
        /// </summary>
        private bool ShouldProcessChannels()
        {
            return (_userConfiguration.ObjectType == UserType.Channel ||
                    _userConfiguration.ObjectType == UserType.O365Group ||
                    _userConfiguration.ObjectType == UserType.Team) &&
                   _userConfiguration.ProcessDocuments;
        }

        /// <summary>
        /// Example: an O365Group with ProcessDocuments off returns true, as does a TeamUser with
        /// mail or calendar on; a TeamUser with neither returns false.
        /// </summary>
        private bool CheckIfProcessMailCalendarFlagsMigration()
        {
            return (_userConfiguration.ObjectType == UserType.O365Group && !_userConfiguration.ProcessDocuments) ||
                   (_userConfiguration.ObjectType == UserType.TeamUser && (_userConfiguration.ProcessCalendar || _userConfiguration.ProcessMail));
        }

        /// <summary>
        /// Passed to the cache loader; it turns counts into status text such as "Fetching users,
        /// currently fetched 500", or "groups" when isGroups is true, and does nothing before
        /// ProcessGroup sets the statistics.
        /// </summary>
        private void CacheFetchingProgressCallback(int entitiesCount, bool isGroups = false)
        {
            if (_exportManager == null)
            {
                return;
            }

            _exportManager.UpdateStatus($"Fetching {(isGroups ? "groups" : "users")}, currently fetched {entitiesCount}",
                MigrationState.Processing);
        }

        /// <summary>
        /// Resolved from the DI container on the first call and cached in the field for later
        /// calls.
        /// </summary>
        protected IFailedItemManager GetFailedItemManager()
        {
            return _failedItemManager ?? (_failedItemManager = DIProvider.Resolve<IFailedItemManager>());
        }
    }
}
