using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.O365Group;
using MelveVia.Migrate.Migration.SharePoint.O365Group.TeamsMetadata;
using System.Net;
using IOneDriveImporter = global::MelveVia.Migrate.Migration.Microsoft.Interfaces.IOneDriveImporter;
using MicrosoftGroupTeamException = global::MelveVia.Migrate.Migration.SharePoint.O365Group.MicrosoftGroupTeamException;
using O365GroupHelper = global::MelveVia.Migrate.Migration.SharePoint.Common.O365GroupHelper;

/// <summary>
/// The destination group or team of TeamsGroupImporter: finding, reusing or creating it, its
/// channels and channel members, its completion, and the channel's conversation document.
/// </summary>
internal sealed partial class TeamsGroupImporter
{
    /// <summary>
    /// Finds the destination group for the source group, or creates it. A team recorded in the
    /// state list (the "team created" row) is reused while its group and team are both live; a
    /// direct migration otherwise creates a new team in migration mode and records it; a
    /// post-migration import uses the group of the import address, or creates it.
    /// </summary>
    /// <param name="internalSystemGroup"></param>
    /// <param name="teamsDirectMigration"></param>
    /// <returns></returns>
    private CheckExistCreateGroupResult CheckExistCreateGroupResult(InternalSystemGroup internalSystemGroup, bool teamsDirectMigration)
    {
        var group = internalSystemGroup as InternalO365Group ?? new InternalO365Group
        {
            Id = internalSystemGroup.Id,
            SourceId = internalSystemGroup.SourceId,
            ImportId = internalSystemGroup.ImportId,
            Name = internalSystemGroup.Name,
            Description = internalSystemGroup.Description,
            Email = internalSystemGroup.Email,
            Aliases = internalSystemGroup.Aliases,
            ExportUserType = internalSystemGroup.ExportUserType,
            ImportUserType = internalSystemGroup.ImportUserType,
            EmailPermission = internalSystemGroup.EmailPermission,
            Members = internalSystemGroup.Members
        };
        var result = new CheckExistCreateGroupResult { Group = group };

        // The team recorded by an earlier run
        if (O365GroupHelper.TryGetReuseGroupId(_directMigrationTeamMetadataEntry != null,
                _directMigrationTeamMetadataEntry?.TeamMetadataDestinationId, out var reuseGroupId))
        {
            var backingGroupLive = _graphHelper.Groups.GetGroupLivenessById(reuseGroupId) != null;
            if (O365GroupHelper.ShouldReuseExistingTeam(backingGroupLive, backingGroupLive && CheckGroupTeamExists(reuseGroupId)))
            {
                Logger.Debug("Using team {0} from the migration history", reuseGroupId);
                group.GroupId = reuseGroupId;
                // The team's own email; when it was not recorded, finalizing falls back on the row's
                group.Email = _directMigrationTeamAdditionalData?.TeamEmail;
                result.GroupIdExistsInMigrationHistory = true;
                result.GroupExistsInDestination = true;
                result.IsDirectMigrationFinalized = _directMigrationTeamAdditionalData?.IsFinalized ?? false;
                return result;
            }

            Logger.Warn("Team {0} of the migration history no longer exists in the destination; a new one is created", reuseGroupId);
        }

        if (teamsDirectMigration)
        {
            _userStatistics.UpdateStatus("Creating team in migration mode", MigrationState.Success);
            var teamId = _graphHelper.Teams.CreateTeamInMigrationMode(group.CreatedDateTime, group.Name, out var email);
            group.GroupId = Guid.Parse(teamId);
            group.Email = email;
            SaveTeamCreatedMetadata(teamId, email);
            ThrottleWaitToCheckTeamChannel(group.GroupId);
            return result;
        }

        var existingGroup = _graphHelper.Groups.GetInternalGroupByEmail(_userProfile.ImportName, _configurationResolver.Configuration.ExchangeWsDomainName);
        if (existingGroup != null)
        {
            Logger.Debug("Using existing group {0} for {1}", existingGroup.GroupId, _userProfile.ImportName);
            group.GroupId = existingGroup.GroupId;
            group.Email = existingGroup.Email;
            result.GroupExistsInDestination = true;

            // The admin needs access to a group it does not own; the roles added are taken back later
            O365GroupHelper.CheckAddAdminOwnerMemberGroup(new CheckAddAdminOwnerMemberGroupArgs
            {
                IsExport = false,
                AdminEmail = _configurationResolver.AdminUserName,
                GraphService = _graphHelper,
                GroupId = existingGroup.GroupId,
                IsOwnedObject = _existingTeamGroupOwnerIds.Contains(existingGroup.GroupId.ToString())
            });
            return result;
        }

        _userStatistics.UpdateStatus("Creating group", MigrationState.Success);
        _graphHelper.Groups.CreateGroup(group, O365GroupHelper.ConvertAdminToAdId(_configurationResolver.Configuration, _graphHelper.Users.AllUsers));
        ThrottleWaitToCheckTeamChannel(group.GroupId);
        return result;
    }

    /// <summary>
    /// Records the created team in the state list: the "team created" row of this export and
    /// import pair, holding the team id and, not yet finalized, its email.
    /// </summary>
    /// <param name="teamId"></param>
    /// <param name="email"></param>
    private void SaveTeamCreatedMetadata(string teamId, string email)
    {
        var metadataListItemId = _teamMetadataManagerSource.GetMetadataIdByListTitle(_formattedTeamsStateSourceId);
        var additionalData = new DirectMigrationTeamAdditionalData { IsFinalized = false, TeamEmail = email };

        // A row whose team is gone is updated in place, so the selector keeps finding one row
        var entry = _directMigrationTeamMetadataEntry ?? new TeamMetadataEntry
        {
            TeamMetadataSourceId = _formattedExportToImportCreationName,
            TeamMetadataItemType = TeamMetadataItemType.Team
        };
        entry.TeamMetadataDestinationId = teamId;
        entry.TeamMetadataAdditionalData = additionalData.ToString();

        _teamMetadataManagerSource.UpdateMetadata(metadataListItemId, new List<TeamMetadataEntry> { entry }, entry.ListItemId > 0);
        _directMigrationTeamMetadataEntry = entry;
        _directMigrationTeamAdditionalData = additionalData;
    }

    /// <summary>
    /// Maps the source channels to the destination team's channels, creating those it lacks, and
    /// adds the missing members of private channels. Channels keeps the site each source channel's
    /// files go to (also recorded for the channel-file export); channelsReversed the destination
    /// channel id of each source channel name.
    /// </summary>
    /// <param name="internalO365Group"></param>
    private void TeamsAddMembers(InternalO365Group internalO365Group)
    {
        if (internalO365Group.Team?.Channels == null || internalO365Group.Team.Channels.Count == 0)
        {
            Logger.Debug("No channels to add for group {0}", internalO365Group.GroupId);
            return;
        }

        // A group whose members were already there has not been made a team yet
        if (!_configurationResolver.Configuration.TeamsDirectMigration)
            ProcessTeamUpdate(internalO365Group);

        _userStatistics.UpdateStatus("Adding team channels and channel members", MigrationState.Success);
        var isMigrationModeTeam = O365GroupHelper.IsMigrationModeTeam(_configurationResolver.Configuration.TeamsDirectMigration, _isDirectMigrationFinalized);

        // The destination's primary channel first: it may be renamed to the source's primary channel
        var teamsStateMapping = new Dictionary<string, ChannelModel>();
        foreach (var destinationChannel in (_graphHelper.Teams.GetChannels(internalO365Group.GroupId) ?? []).OrderBy(x => !x.IsPrimary))
        {
            if (destinationChannel.IsPrimary)
                CreateChannel(destinationChannel, internalO365Group, teamsStateMapping);
            else
                teamsStateMapping.TryAdd(destinationChannel.DisplayName, destinationChannel);
        }

        foreach (var sourceChannel in internalO365Group.Team.Channels)
        {
            if (Controller.Stop) throw new MicrosoftGroupTeamException(ManualStop);

            try
            {
                var isPrivateChannel = !string.IsNullOrEmpty(sourceChannel.MembershipType) && O365GroupHelper.IsSharedOrPrivateChannel(sourceChannel.MembershipType);
                var members = isPrivateChannel && !isMigrationModeTeam ? GetChannelMembersToAdd(sourceChannel) : new List<ChannelMemberModel>();

                if (!teamsStateMapping.TryGetValue(sourceChannel.DisplayName, out var mappedChannel))
                {
                    Logger.Debug("Creating channel {0} in group {1}", sourceChannel.DisplayName, internalO365Group.GroupId);
                    mappedChannel = _graphHelper.Teams.CreateChannel(internalO365Group.GroupId, new ChannelModel
                    {
                        DisplayName = sourceChannel.DisplayName,
                        Description = sourceChannel.Description,
                        IsFavoriteByDefault = sourceChannel.IsFavoriteByDefault,
                        MembershipType = isPrivateChannel ? sourceChannel.MembershipType : "standard",
                        CreatedDateTime = sourceChannel.CreatedDateTime,
                        ChannelMembers = members
                    }, isMigrationModeTeam, null);
                }
                else if (members.Count > 0)
                {
                    AddMissingChannelMembers(internalO365Group.GroupId, mappedChannel.Id, members);
                }

                channelsReversed[sourceChannel.DisplayName] = mappedChannel.Id;
                _channels[sourceChannel.Id] = isPrivateChannel
                    ? GetPrivateChannelSiteUrl(internalO365Group.GroupId, mappedChannel.Id)
                    : internalO365Group.SharePointUrl;

                // The channel-file export reads where the channel's files go from the export's record
                new ChannelFileSystemInfoHelper(_configurationResolver.Configuration, _importName).AddUpdateChannel(
                    new InternalChannelFileSystemInfo(_configurationResolver.Configuration, _importName)
                    {
                        Id = sourceChannel.Id,
                        DisplayName = sourceChannel.DisplayName,
                        Description = sourceChannel.Description ?? string.Empty,
                        DestinationWebUrl = _channels[sourceChannel.Id] ?? string.Empty,
                        IsSharedOrPrivate = isPrivateChannel,
                        IsPrimary = sourceChannel.IsPrimary,
                        CreatedDateTime = sourceChannel.CreatedDateTime
                    });
            }
            catch (Exception ex) when (ex is not MicrosoftGroupTeamException)
            {
                Logger.Error(ex, "Failed to add channel {0} to group {1}", sourceChannel.DisplayName, internalO365Group.GroupId);
            }
        }
    }

    /// <summary>
    /// The private channel's members as destination users, with the admin as an owner so that the
    /// channel can be written.
    /// </summary>
    /// <param name="sourceChannel"></param>
    /// <returns></returns>
    private List<ChannelMemberModel> GetChannelMembersToAdd(ChannelModel sourceChannel)
    {
        var sourceMembers = new List<ChannelMemberModel>();
        foreach (var member in (sourceChannel.ChannelMembers ?? []).Where(x => !string.IsNullOrEmpty(x?.Email)))
        {
            var email = member.Email;
            DomainReplacer.ReplaceDomainAddreses(ref email, DomainReplacementType.None, _configurationResolver.Configuration, null);
            sourceMembers.Add(new ChannelMemberModel { Email = email, Roles = member.Roles });
        }

        var members = O365GroupHelper.ConvertChannelMembersToIds(sourceMembers, _graphHelper.Users.AllUsers);
        foreach (var admin in O365GroupHelper.ConvertAdminToMemberId(_configurationResolver.AdminUserName, ["owner"], _graphHelper.Users.AllUsers))
        {
            if (IsOwnerMissing(admin, members))
                members.Add(admin);
        }

        return members;
    }

    /// <summary>
    /// Adds to an existing channel the members it lacks: owners by their owner role, members by
    /// their user id.
    /// </summary>
    /// <param name="groupId"></param>
    /// <param name="channelId"></param>
    /// <param name="members"></param>
    private void AddMissingChannelMembers(Guid groupId, string channelId, List<ChannelMemberModel> members)
    {
        var existingMembers = _graphHelper.Teams.GetChannelMembers(groupId, channelId) ?? [];
        foreach (var member in members)
        {
            var isMissing = member.Roles.Contains("owner")
                ? IsOwnerMissing(member, existingMembers)
                : !existingMembers.Any(x => x != null && string.Equals(x.UserId, member.UserId));
            if (!isMissing)
                continue;

            try
            {
                _graphHelper.Teams.UpdateChannelMember(groupId, channelId, member);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to add {0} to channel {1}", member.Email, channelId);
            }
        }
    }

    /// <summary>
    /// The site of a private channel's files, or empty while it cannot be read.
    /// </summary>
    /// <param name="groupId"></param>
    /// <param name="channelId"></param>
    /// <returns></returns>
    private string GetPrivateChannelSiteUrl(Guid groupId, string channelId)
    {
        try
        {
            return O365GroupHelper.GetSafePrivateSiteUrl(_graphHelper.Teams.GetChannelFileSystemInfo(groupId, channelId)?.WebUrl);
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "The files folder of private channel {0} could not be read", channelId);
            return string.Empty;
        }
    }

    /// <summary>
    /// Makes the group a team once it has its members, unless it is one already.
    /// </summary>
    /// <param name="internalO365Group"></param>
    private void ProcessTeamUpdate(InternalO365Group internalO365Group)
    {
        if (CheckGroupTeamExists(internalO365Group.GroupId))
            return;

        // A direct migration creates its team as a team; there is no group to convert
        if (_configurationResolver.Configuration.TeamsDirectMigration)
        {
            Logger.Warn("Team {0} could not be found", internalO365Group.GroupId);
            return;
        }

        Logger.Debug("Creating team from group {0}", internalO365Group.GroupId);
        _userStatistics.UpdateStatus("Creating team from group", MigrationState.Success);
        _graphHelper.Groups.CreateTeamFromGroup(internalO365Group.GroupId, [HttpStatusCode.Conflict]);
    }

    /// <summary>
    /// Completes the migration of every channel of the team, which the team's completion requires.
    /// </summary>
    /// <param name="id"></param>
    private void PrepareTeamMigrationCompletion(Guid id)
    {
        _userStatistics.UpdateStatus("Completing team channels", MigrationState.Success);
        foreach (var channel in _graphHelper.Teams.GetChannels(id) ?? [])
        {
            Logger.Trace("Completing channel {0} of team {1}", channel.Id, id);
            _graphHelper.Teams.CompleteChannelMigration(id, channel.Id);
        }
    }

    /// <summary>
    /// Imports the channel's conversations as one HTML document in the channel's folder of the
    /// library, and returns what was uploaded.
    /// </summary>
    /// <param name="oneDriveImporter"></param>
    /// <param name="groupId"></param>
    /// <param name="channelDisplayName"></param>
    /// <param name="sourceChannelId"></param>
    /// <param name="chatIds"></param>
    /// <param name="library"></param>
    /// <returns></returns>
    private List<UploadedDocument> ProcessChannelMessagesSingle(IOneDriveImporter oneDriveImporter, Guid groupId, string channelDisplayName,
        string sourceChannelId, List<string> chatIds, SharePointDocumentLibrary library)
    {
        if (chatIds.Count == 0)
        {
            Logger.Debug("No messages for channel {0} of group {1}", channelDisplayName, groupId);
            return [];
        }

        var configuration = _configurationResolver.Configuration;
        // A team keeps a channel's files in a folder of the channel's name
        var conversationDocument = Office365ConversationBuilder.CreateConversationDocument(configuration, _importName,
            sourceChannelId, channelDisplayName, library.Id, channelDisplayName, null);
        conversationDocument.StreamType = DocumentLocationType.MicrosoftTeams;
        _destinationFolderProcessor?.ProcessFolderPath(conversationDocument.StreamType, library, true);
        _destinationFolderProcessor?.SetParentFolder(conversationDocument);

        var conversationHtml = Office365ConversationBuilder.CreateFile(configuration, _userStatistics, sourceChannelId,
            channelDisplayName, chatIds, _importName);
        if (conversationHtml == null)
        {
            Logger.Debug("No conversation document for channel {0} of group {1}", channelDisplayName, groupId);
            return [];
        }

        conversationDocument.FileSize = conversationHtml.Length;
        conversationDocument.FileBytes = conversationHtml;
        conversationDocument.Save(true);

        return oneDriveImporter.ProcessDocumentId(_userStatistics, conversationDocument.Id, new List<AclItem>());
    }
}
