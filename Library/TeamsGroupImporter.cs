/*
 * Imports one source group or Microsoft Teams team into a destination tenant through Microsoft
 * Graph, and keeps progress in SharePoint metadata lists. The constructor builds the Graph service
 * and, for direct Teams migration or team objects, loads a state row keyed by a hash of the export
 * and import names. ProcessGroup must run before the channel calls, because it sets the target
 * group, the finalization flag and, in direct mode, the per-group metadata manager that message
 * import relies on. ProcessTeamChannelMessages then sends each channel either to message import,
 * which posts root messages before replies and records source-to-destination ids, or to file
 * upload into the group's document library. Membership is reconciled against the target, outcomes
 * go through the ItemResult helpers, and finalization completes the channels and the team and
 * marks the state row finalized.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Groups.Office365Group;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using MelveVia.Migrate.Migration.Microsoft.Service;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.Common.Models;
using MelveVia.Migrate.Migration.SharePoint.O365Group;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.O365Group.TeamsMetadata;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using NLog;
using System.Diagnostics;
using System.Net;
using DIProvider = MelveVia.Migrate.Common.DI.DIProvider;
using IGraphConfigurationResolver = global::MelveVia.Migrate.Migration.Microsoft.Interfaces.IGraphConfigurationResolver;
using IGraphService = global::MelveVia.Migrate.Migration.Microsoft.Interfaces.IGraphService;
using IOneDriveCsom = global::MelveVia.Migrate.Migration.Microsoft.Interfaces.IOneDriveCsom;
using InternalChatMessage = global::MelveVia.Migrate.Migration.Core.InternalObjects.InternalChatMessage;
using MicrosoftGroupTeamException = global::MelveVia.Migrate.Migration.SharePoint.O365Group.MicrosoftGroupTeamException;
using MicrosoftTeamChannelMessageArgs = global::MelveVia.Migrate.Migration.Microsoft.Models.Args.MicrosoftTeamChannelMessageArgs;
using UserType = global::MelveVia.Migrate.Migration.Core.UserType;
using O365GroupHelper = global::MelveVia.Migrate.Migration.SharePoint.Common.O365GroupHelper;
using IO365GroupImporter = global::MelveVia.Migrate.Migration.Microsoft.Interfaces.IO365GroupImporter;
using ChannelMemberRoleType = global::MelveVia.Migrate.Migration.Core.InternalSystemGroupMemberType;
using Team = global::Microsoft.Graph.Models.Team;

internal sealed partial class TeamsGroupImporter : IO365GroupImporter
{
    private static readonly Logger Logger = LogManager.GetLogger("MelveVia.Migrate.Migration.SharePoint.O365Group.TeamsGroupImporter");
    private readonly IGraphConfigurationResolver _configurationResolver;
    private readonly IGraphService _graphHelper;
    private readonly IUserStatistics _userStatistics;
    private readonly UserConfiguration _userProfile;
    /// <summary>
    /// Exposed through Channels; it is not read or written by the methods in this class body.
    /// </summary>
    private readonly Dictionary<string, string> _channels = new();
    /// <summary>
    /// Keyed by source channel display name, giving the destination channel id. Message import,
    /// file upload, the permission message and channel completion all look a channel up here, and
    /// each of them returns early when the name has no entry.
    /// </summary>
    private readonly Dictionary<string, string> channelsReversed = new();
    /// <summary>
    /// Ids of objects owned by the admin user, replaced in ProcessGroup only when the admin is in
    /// the user cache and the lookup succeeds; otherwise the previous list (initially empty) stays.
    /// </summary>
    private List<string> _existingTeamGroupOwnerIds = [];
    /// <summary>
    /// Buffer of message mappings created during one ProcessChatMessages call; it is flushed to the
    /// channel metadata list and cleared at the end of that call, including when the call fails.
    /// </summary>
    private readonly List<TeamMetadataEntry> _adjustedMappings = [];
    /// <summary>
    /// Message mappings read from the current channel's metadata list, reloaded at the start of
    /// every ProcessChatMessages call; used to skip messages migrated in earlier runs and to
    /// resolve reply parents posted by earlier runs.
    /// </summary>
    private List<TeamMetadataEntry> _existingMappings = [];
    /// <summary>
    /// Source message id to destination message id for root messages posted by this instance.
    /// ProcessChatMessages does not clear it, so replies in a later chat id or call can still find
    /// parents posted earlier.
    /// </summary>
    private readonly Dictionary<string, string> _adjustedMessageToReplyMappings = new();
    /// <summary>
    /// Member result ids already reported by this instance; when multiple sources are not allowed,
    /// a result whose id is already here is dropped from later batches.
    /// </summary>
    private readonly HashSet<string> _exportIdHashCodes = new();
    /// <summary>
    /// Metadata manager bound to the target group's SharePoint site, created in ProcessGroup for
    /// direct migration; ProcessChatMessages needs it to be set.
    /// </summary>
    private ITeamMetadataManager _teamMetadataManager;
    /// <summary>
    /// Metadata manager bound to the import-name context, which holds the team state list used by
    /// the constructor and by finalization.
    /// </summary>
    private ITeamMetadataManager _teamMetadataManagerSource;
    private readonly string _importName;
    /// <summary>
    /// Title of the team state list, "New-" followed by an MD5 hash of the export and import names.
    /// </summary>
    private string _formattedTeamsStateSourceId;
    /// <summary>
    /// Set by ProcessGroup; finalization, membership updates and team settings in the channel path
    /// all read the group from here.
    /// </summary>
    private InternalO365Group _internalO365Group;
    /// <summary>
    /// Copied from the group lookup result in ProcessGroup; when true, channel messages are only
    /// recorded and not posted, and finalization steps are skipped.
    /// </summary>
    private bool _isDirectMigrationFinalized;
    /// <summary>
    /// Canonical state row and its parsed data, set only when the constructor finds a matching row;
    /// otherwise both stay null.
    /// </summary>
    private TeamMetadataEntry _directMigrationTeamMetadataEntry;
    private DirectMigrationTeamAdditionalData _directMigrationTeamAdditionalData;
    private string _formattedExportToImportCreationName;
    /// <summary>
    /// Set to the group's SharePoint URL when documents or channel messages are exported.
    /// </summary>
    private string _sharepointUrlsStateSourceId;
    private readonly IDestinationFolderProcessor _destinationFolderProcessor;
    private readonly IOneDriveCsom _oneDriveClientContext;

    public Dictionary<string, string> Channels => _channels;

    public TeamsGroupImporter(IGraphConfigurationResolver configurationResolver, IUserStatistics statistics,
        UserConfiguration userProfile, IOneDriveCsom oneDriveClientContext, string importName, IImportMonitor importMonitor)
    {
        // Every dependency is validated before any field is assigned, so an empty ImportName fails
        // here rather than later in a cache or list lookup. The importName parameter is used only
        // for the state manifest context; the rest of the class uses userProfile.ImportName.
        ThrowIf.Argument.IsNull(configurationResolver);
        ThrowIf.Argument.IsNull(statistics);
        ThrowIf.Argument.IsNull(userProfile);
        ThrowIf.Argument.IsEmpty(userProfile.ImportName);
        ThrowIf.Argument.IsNull(oneDriveClientContext);

        _configurationResolver = configurationResolver;
        _userStatistics = statistics;
        _userProfile = userProfile;
        _importName = userProfile.ImportName;
        // Each importer builds its own Graph service from the resolver, and the group and user
        // caches below live on that service.
        _graphHelper = new GraphService(_configurationResolver);
        _oneDriveClientContext = oneDriveClientContext;

        // Initialize cache for the admin user (cache per admin user)
        _graphHelper.Groups.InitialiseGroupCache(_userStatistics.UserId, (count, online) =>
            _userStatistics.UpdateStatus($"Caching {(online ? "online" : "offline")} group {count}", MigrationState.Success));

        // Stays null until ProcessGroup assigns the resolved group; the channel methods
        // dereference it during finalization.
        _internalO365Group = null;

        if (!string.IsNullOrEmpty(userProfile.DocumentsDestinationPath))
        {
            // A destination folder processor is resolved only when a documents destination path is
            // configured; otherwise the field stays null.
            var factory = DIProvider.Resolve<IDestinationFolderProcessorFactory>();
            _destinationFolderProcessor = factory.GetProcessor(_configurationResolver.Configuration, userProfile,
                importMonitor, statistics);
        }

        // For direct migration or users using Teams Migration, generate a breadcrumb manifest
        if (_configurationResolver.Configuration.TeamsDirectMigration || _userProfile.ObjectType == UserType.MicrosoftTeam)
            ProcessTeamsStateManifest(oneDriveClientContext, importName, _configurationResolver.Configuration.TeamsDirectMigration);
    }

    /// <summary>
    /// Process Teams state manifest
    /// </summary>
    /// <param name="oneDriveClientContext"></param>
    /// <param name="importName"></param>
    /// <param name="teamsDirectMigration"></param>
    private void ProcessTeamsStateManifest(IOneDriveCsom oneDriveClientContext, string importName, bool teamsDirectMigration)
    {
        // For example, export name "A" and import name "B" give "A", the separator and "B"; that
        // string is hashed with MD5, and the list title becomes "New-" followed by the hash, so
        // the same export-import pair always maps to the same state list.
        _formattedExportToImportCreationName = _userProfile.ExportName + Seperators.UNIQUE_HISTORY_ID_SEPERATOR + _userProfile.ImportName;
        var itemhash = StringUtil.MD5(_formattedExportToImportCreationName, false);
        _formattedTeamsStateSourceId = "New-" + itemhash;

        // Context
        _teamMetadataManagerSource = new TeamMetadataManager(_graphHelper, oneDriveClientContext, importName);

        // Direct migration sets up the state list first and then reads all of its rows, so a
        // missing list is created. Otherwise only an existing list is read, and when none is found
        // the method returns with no state row, leaving the direct migration fields null.
        List<TeamMetadataEntry> importMappings;
        // If using direct migration, ensure list of exports is applicable for import
        if (teamsDirectMigration)
        {
            _teamMetadataManagerSource.SetUpMetadata(_formattedTeamsStateSourceId);
            var metadataListItemId = _teamMetadataManagerSource.GetMetadataIdByListTitle(_formattedTeamsStateSourceId);
            var metadataListItems = _teamMetadataManagerSource.GetMetadataItems(metadataListItemId);
            importMappings = metadataListItems;
        }
        else
        {
            // Use a safe lookup; if nothing found, gracefully return
            if (!_teamMetadataManagerSource.TryGetExistingMetadataItems(_formattedTeamsStateSourceId, out var metadataListItems))
            {
                return;
            }

            importMappings = metadataListItems;
        }

        // The selector picks one canonical row for this export-import name and reports how many
        // rows qualified; when more than one matched, a warning is logged and the selected row is
        // still used.
        var directMigrationStateEntry = TeamMetadataSelector.SelectCanonicalTeamRow(importMappings, _formattedExportToImportCreationName, out int canonicalCandidateCount);

        if (canonicalCandidateCount > 1)
        {
            Logger.Warn("Multiple canonical team metadata rows matched selection criteria: count={MatchCount} for ImportToExportCreationName={ImportToExportCreationName}", canonicalCandidateCount, _formattedExportToImportCreationName);
        }

        if (directMigrationStateEntry != null)
        {
            _directMigrationTeamMetadataEntry = directMigrationStateEntry;
            // The row's additional data must parse; a null result throws, which propagates out of
            // the constructor and prevents the importer from being built.
            _directMigrationTeamAdditionalData = DirectMigrationTeamAdditionalData.Parse(_directMigrationTeamMetadataEntry.TeamMetadataAdditionalData);
            if (_directMigrationTeamAdditionalData == null)
                throw new MicrosoftGroupTeamException("DirectMigrationTeamAdditionalData not found in additional data");
        }
    }

    /// <summary>
    /// Process direct migration state manifest
    /// </summary>
    /// <param name="internalSystemGroup"></param>
    /// <returns></returns>
    public InternalO365Group ProcessGroup(InternalSystemGroup internalSystemGroup)
    {
        // Runs in a fixed order: load the user cache, read the admin's owned objects, resolve or
        // create the group, copy the lookup flags onto it, prepare metadata and SharePoint state,
        // then apply team settings and members. Any exception is logged once and rethrown to the
        // caller.
        ThrowIf.Argument.IsNull(internalSystemGroup);

        InternalO365Group internalO365Group;
        try
        {
            // Check if the admin user has any existing groups they own
            // Initialise the users and get the user iD
            _graphHelper.Users.InitialiseUsersCache(_userProfile.ImportName, InitialiseUsersCacheOutput);
            Logger.Debug("Processing group {InternalSystemGroupName}", internalSystemGroup.Name);
            // The admin's owned objects are fetched only when the admin appears in the user cache;
            // a failed lookup is logged and does not stop group processing.
            if (_graphHelper.Users.AllUsers != null && _graphHelper.Users.AllUsers.ContainsKey(_configurationResolver.AdminUserName))
            {
                try
                {

                    _existingTeamGroupOwnerIds = _graphHelper.Users.GetCachedUserOwnedObjects(
                        _graphHelper.Users.AllUsers[_configurationResolver.AdminUserName].UniqueId, Direction.Import);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to get admin group for user {AdminUserName}",
                        _configurationResolver.AdminUserName);
                }
            }

            _userStatistics.UpdateStatus("Intialising group", MigrationState.Success);

            // A stop request aborts before the group is created or looked up, by throwing the
            // manual-stop exception that the outer catch logs and rethrows.
            if (Controller.Stop) throw new MicrosoftGroupTeamException(ManualStop);

            var groupResult = CheckExistCreateGroupResult(internalSystemGroup, _configurationResolver.Configuration.TeamsDirectMigration);

            internalO365Group = groupResult.Group;
            if (internalO365Group == null)
                throw new MicrosoftGroupTeamException("Failed to create or retrieve group for " + internalSystemGroup.Name);

            // These flags are copied onto the group because RemoveAdminFromExistingGroup reads
            // them to decide whether to list current target members before adding missing ones.
            _isDirectMigrationFinalized = groupResult.IsDirectMigrationFinalized;
            internalO365Group.GroupExistsInDestination = groupResult.GroupExistsInDestination;
            internalO365Group.GroupIdExistsInMigrationHistory = groupResult.GroupIdExistsInMigrationHistory;
            _internalO365Group = internalO365Group;

            // Initialize SharePoint metadata tracking for file migration
            // This enables recording of migrated file metadata to SharePoint state lists
            if (_configurationResolver.Configuration.TeamsDirectMigration && _teamMetadataManager == null)
            {
                // The per-group metadata manager is created only once per instance, from the
                // group's SharePoint URL; later calls keep the first one.
                var groupDetails = _graphHelper.Groups.GetO365GroupSharePointUrl(internalO365Group.GroupId);
                _teamMetadataManager = new TeamMetadataManager(_graphHelper, _oneDriveClientContext, groupDetails);
            }

            // Add missing members and owners
            if (!_configurationResolver.Configuration.TeamsDirectMigration)
                RemoveAdminFromExistingGroup(internalO365Group);

            //Get the correct group id for the sharepoint list

            if (IsDocumentExport())
            {
                // When documents or channel messages are exported, the group's SharePoint URL is
                // required; an empty URL throws, and the outer catch logs and rethrows it.
                internalO365Group.SharePointUrl = _graphHelper.Groups.GetO365GroupSharePointUrl(internalO365Group.GroupId);
                _sharepointUrlsStateSourceId = internalO365Group.SharePointUrl;
                if (string.IsNullOrEmpty(internalO365Group.SharePointUrl))
                    throw new SharePointImporterException("SharePointUrl could not be found for group");

            }

            // Team objects get their settings copied only outside direct migration; in direct
            // migration UpdateTeam runs during finalization instead. Team members are added in
            // both modes.
            if (_userProfile.ObjectType == UserType.MicrosoftTeam)
            {
                if (!_configurationResolver.Configuration.TeamsDirectMigration)
                {
                    // Update the team settings
                    UpdateTeam(internalO365Group);
                }
                TeamsAddMembers(internalO365Group);
                _userStatistics.UpdateStatus("Intialising group", MigrationState.Success);
            }

            if (!_configurationResolver.Configuration.TeamsDirectMigration)
            {
                AddMembersToGroup(internalO365Group);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Fatal error occurred processing group. ");
            throw;
        }

        return internalO365Group;
    }

    private bool IsDocumentExport()
    {
        // True when documents are processed or channel messages are exported, whether export-only
        // or export-and-import; ProcessGroup uses this to decide whether the group's SharePoint
        // URL must be resolved.
        return _userProfile.ProcessDocuments ||
               _configurationResolver.Configuration.ExportChannelMessageType == ExportChatMessage.Export ||
               _configurationResolver.Configuration.ExportChannelMessageType == ExportChatMessage.ExportAndImport;
    }

    /// <summary>
    /// Initialise the users cache output
    /// </summary>
    /// <param name="count"></param>
    /// <param name="online"></param>
    private void InitialiseUsersCacheOutput(int count, bool online)
    {
        // Progress callback for the user cache; for example, count 42 read offline gives the
        // status "Caching offline user 42".
        _userStatistics?.UpdateStatus("Caching " + (online ? "online" : "offline") + " user " + count, MigrationState.Success);
    }

    /// <summary>
    /// Builds the group details from the internal group
    /// </summary>
    /// <param name="internalO365Group"></param>
    private void AddMembersToGroup(InternalO365Group internalO365Group)
    {
        ThrowIf.Argument.IsNull(internalO365Group);
        if (string.IsNullOrEmpty(internalO365Group.Name))
        {
            Logger.Debug("Group could not be added due to group name being empty for group id {0}", internalO365Group.Id);
            return;
        }

        var group = new Group { DisplayName = internalO365Group.Name };
        if (!string.IsNullOrEmpty(internalO365Group.Description))
        {
            group.Description = internalO365Group.Description;
        }
    }

    /// <summary>
    /// Process teams channel messages
    /// </summary>
    /// <param name="args"></param>
    public void ProcessTeamChannelMessages(MicrosoftTeamChannelMessageArgs args)
    {
        // In direct migration, messages are posted only when chat ids are supplied, and
        // finalization steps run only when FinalizeTeamsDirectMigration is set; outside direct
        // migration every call goes to the file upload path.
        if (_configurationResolver.Configuration.TeamsDirectMigration)
        {
            if (args.ChatIds?.Count > 0)
            {
                ProcessChatMessages(args, _isDirectMigrationFinalized);
            }
            // A team that is not yet finalized, with a channel whose export is complete, has that
            // channel completed; on the last channel the team is also finalized and members are
            // added. In every other case with finalization enabled, members are added right away.
            if (_configurationResolver.Configuration.FinalizeTeamsDirectMigration)
            {
                if (!_isDirectMigrationFinalized && args.IsChannelExportComplete)
                {
                    UpdateExcludedChannel(args);
                    if (args.IsLastChannelToProcess)
                    {
                        UpdateTeamMetadataFinalized(args);
                        RemoveAdminFromExistingGroup(_internalO365Group);
                        return;
                    }
                }
                else
                {
                    // If the team is already finalized, just add the members to the team
                    RemoveAdminFromExistingGroup(_internalO365Group);
                    return;
                }
            }
        }
        else
        {
            // Post-migration import of Teams by default
            ProcessChannelFiles(args);
        }
    }

    /// <summary>
    /// Teams by deault will be finalised through command only
    /// </summary>
    /// <param name="args"></param>
    private void UpdateExcludedChannel(MicrosoftTeamChannelMessageArgs args)
    {
        // Repeats the finalization setting check so the method does nothing when it is off. A
        // missing display name or a name with no destination mapping is logged and returned
        // without error.
        if (!_configurationResolver.Configuration.FinalizeTeamsDirectMigration)
        {
            return;
        }

        Logger.Trace("Updating excluded channel for team");
        ThrowIf.Argument.IsNull(args);

        string source = null;
        // Get the source channel from the channel details
        if (args.ChannelDetails.TryGetValue(ChannelNameDisplay, out var displayName))
        {
            source = displayName.ToString();
        }

        if (string.IsNullOrEmpty(source))
        {
            Logger.Debug("Source channel name could not be found in channel details for group {SourceId}", source);
            return;
        }

        // Get the channel id mapping used previously to create teams channels
        if (!channelsReversed.TryGetValue(source, out var mappedChannelGraphId))
        {
            Logger.Warn("Source channel could not be found for name: {0}", source);
            return;
        }

        var id = args.GroupId;
        Logger.Trace("Updating excluded channel {0} to {1}", source, mappedChannelGraphId);
        // Completion is applied to the destination channel id mapped from the source display name,
        // within the group supplied in the arguments.
        _graphHelper.Teams.CompleteChannelMigration(id, mappedChannelGraphId);
    }

    /// <summary>
    /// Teams by deault will be finalised through command only
    /// </summary>
    /// <param name="args"></param>
    private void UpdateTeamMetadataFinalized(MicrosoftTeamChannelMessageArgs args)
    {
        // Repeats the finalization setting check. Team completion runs only on the last channel,
        // while team settings and the state row update run on every call that passes the check.
        if (!_configurationResolver.Configuration.FinalizeTeamsDirectMigration)
        {
            return;
        }
        Logger.Trace("Updating team metadata finalized");
        var id = args.GroupId;

        if (args.IsLastChannelToProcess)
        {
            PrepareTeamMigrationCompletion(id);
            Logger.Trace("Updating team state {0}", id);
            _graphHelper.Teams.CompleteTeamMigration(id);
        }

        UpdateTeam(_internalO365Group);
        AddMembersToGroup(_internalO365Group);

        // Update the metadata directly here
        var metadataListItemId = _teamMetadataManagerSource.GetMetadataIdByListTitle(_formattedTeamsStateSourceId);
        var metadataRows = _teamMetadataManagerSource.GetMetadataItems(metadataListItemId);
        var directMigrationStateEntry = TeamMetadataSelector.SelectCanonicalTeamRow(metadataRows, _formattedExportToImportCreationName);

        if (directMigrationStateEntry != null)
        {
            var existingAdditionalData = DirectMigrationTeamAdditionalData.Parse(directMigrationStateEntry.TeamMetadataAdditionalData);
            // The stored additional data is rebuilt from two values: IsFinalized set to true, and
            // a team email resolved from the group's current email, the email already stored in
            // the row and the email parsed at construction.
            var newData = new DirectMigrationTeamAdditionalData
            {
                IsFinalized = true,
                TeamEmail = O365GroupHelper.ResolvePreservedTeamEmail(
                    _internalO365Group.Email,
                    existingAdditionalData?.TeamEmail,
                    _directMigrationTeamAdditionalData?.TeamEmail)
            };

            directMigrationStateEntry.TeamMetadataAdditionalData = newData.ToString();
            _teamMetadataManagerSource.UpdateMetadata(metadataListItemId, new List<TeamMetadataEntry> { directMigrationStateEntry }, true);
        }
    }

    /// <summary>
    /// Teams by deault will be finalised through command only
    /// </summary>
    /// <param name="args"></param>
    public void ProcessChannelFiles(MicrosoftTeamChannelMessageArgs args)
    {
        // Every failure in this method, including argument checks, is logged and swallowed, so the
        // caller is not told that the channel's files were not uploaded.
        try
        {
            ThrowIf.Argument.IsNull(args);
            ThrowIf.Argument.IsNull(args.OneDriveImporter);
            ThrowIf.Argument.IsNull(args.SharePointOnlineService);
            ThrowIf.Argument.IsNull(args.ChannelDetails);
            ThrowIf.Argument.IsNull(args.ChatIds);
            ThrowIf.Argument.IsNull(args.GroupId);

            var channelDisplayName = string.Empty;
            var sourceChannelId = string.Empty;

            // Get details from the channel message
            if (args.ChannelDetails.TryGetValue(ChannelNameDisplay, out var displayName))
            {
                channelDisplayName = displayName.ToString();
            }
            if (args.ChannelDetails.TryGetValue(ChannelNameId, out var channelId))
            {
                sourceChannelId = channelId.ToString();
            }

            SharePointDocumentLibrary library;
            if (args.SharePointOnlineService != null && _userProfile.ObjectType == UserType.Office365GroupDynamic || _userProfile.ObjectType == UserType.VivaEngage)
            {
                // Get dynamic subsite
                var siteLists = args.SharePointOnlineService?.SiteLists;

                // For dynamic groups the target is the first site list whose BaseTemplate is 700;
                // no such list throws.
                if (_userProfile.ObjectType == UserType.Office365GroupDynamic)
                {
                    // Find unique destination OneDrive site
                    var destSPList = siteLists?.FirstOrDefault(x => x.Value.BaseTemplate == 700);
                    if (destSPList?.Value == null)
                    {
                        throw new MicrosoftGroupTeamException("A dynamic list could not be found in Microsoft Teams");
                    }

                    library = new SharePointDocumentLibrary
                    {
                        Id = destSPList.Value.Value.Id.ToString(),
                        IsDefault = true,
                        Name = destSPList.Value.Value.Title,
                        IsOffice365Group = true
                    };
                }
                else
                {
                    // Find the correct list using site lists from our export
                    var destSPList = siteLists?.OrderBy(x => x.Value.Created).FirstOrDefault(x => x.Value.Title == _userProfile.GivenName);
                    if (destSPList?.Value == null)
                    {
                        throw new MicrosoftGroupTeamException("A viva engage group site with name " + _userProfile.GivenName + " could not be found");
                    }

                    library = new SharePointDocumentLibrary
                    {
                        Id = destSPList.Value.Value.Id.ToString(),
                        IsDefault = true,
                        Name = destSPList.Value.Value.Title,
                        IsOffice365Group = true
                    };
                }
            }
            else
            {
                List<List> destSpLibraries;
                // A standard channel uses the group's own lists from Graph. A private channel has
                // its own site, so its URL is split into host and path, the site is looked up, and
                // that site's lists are used.
                if (!args.IsPrivateChannel)
                {
                    // Get the list of libraries from graph
                    destSpLibraries = _graphHelper.Groups.GetO365GroupSharePointLists(args.GroupId);
                }
                else
                {
                    // We will need to do it differently here because aadGroup does not have a champagne site
                    if (string.IsNullOrEmpty(args.ChannelUrl))
                    {
                        Logger.Debug("ChannelURL is null for group {ChannelNameDisplay} and {GroupId}", sourceChannelId, args.GroupId);
                        return;
                    }
                    O365GroupHelper.GetHostAndPath(args.ChannelUrl, out var siteHost, out var path, false, false, true);
                    var spResult = _graphHelper.Sites.GetSharePointSite(path, siteHost);
                    var partial = spResult?.Id;
                    if (string.IsNullOrEmpty(partial))
                    {
                        Logger.Debug("Site Partial for site could not be found for url {ChannelNameDisplay} and {GroupId}", sourceChannelId, args.GroupId);
                        return;
                    }
                    destSpLibraries = _graphHelper.Sites.GetSiteSharePointLists(partial, null);
                }
                // A null list result is logged and returns quietly, while an empty list throws a
                // group exception, which the outer catch logs.
                if (destSpLibraries == null)
                {
                    Logger.Debug("SP Libraries could not be found for {ChannelNameDisplay} and {GroupId}", sourceChannelId, args.GroupId);
                    return;
                }

                if (!destSpLibraries.Any())
                {
                    throw new MicrosoftGroupTeamException($"A last message or hold channel could not be found for {args.GroupId}");
                }

                Logger.Debug("SP Libraries for {0}: {1}", args.GroupId, string.Join(",", destSpLibraries.Select(x => x.Name)));
                // The target library is the list whose display name equals the configured group
                // document library name, ignoring case; without it the method throws.
                var destMainFolder = destSpLibraries.FirstOrDefault(x => _configurationResolver.Configuration.Office365GroupDocumentLibraryName.Equals(x.DisplayName, StringComparison.OrdinalIgnoreCase));

                if (destMainFolder == null)
                {
                    var message = $"The {_configurationResolver.Configuration.Office365GroupDocumentLibraryName} could not be found for {args.GroupId}";
                    Logger.Debug(message);
                    throw new MicrosoftGroupTeamException(message);
                }

                library = new SharePointDocumentLibrary { Id = destMainFolder.Id, IsDefault = true, Name = destMainFolder.DisplayName };
            }

            // These checks come after library resolution, so an empty channel name or id still
            // reaches the SharePoint lookups before failing here.
            ThrowIf.Argument.IsEmpty(channelDisplayName);
            ThrowIf.Argument.IsEmpty(sourceChannelId);

            args.SharePointOnlineService?.InitialiseLibrary(library, false);

            // Team objects need a channel mapping before any upload. For other object types the
            // upload proceeds, but the permission message further down needs a mapping and is
            // skipped without one.
            if (_userProfile.ObjectType == UserType.MicrosoftTeam && !channelsReversed.ContainsKey(channelDisplayName))
            {
                Logger.Debug($"Unable to use channel as mapping could not be found for {channelDisplayName} and group {args.GroupId}");
                return;
            }

            var uploadedDocs = ProcessChannelMessagesSingle(args.OneDriveImporter, args.GroupId, channelDisplayName,
                                                            sourceChannelId, args.ChatIds, library);

            if (!channelsReversed.ContainsKey(channelDisplayName))
            {
                return;
            }

            var mappedChannelId = channelsReversed[channelDisplayName];
            // The permission check message is sent only with a non-empty group id and a mapped
            // destination channel id.
            if (args.GroupId != Guid.Empty && !string.IsNullOrEmpty(mappedChannelId))
            {
                ProcessUploadedDocumentPermissions(args.GroupId, mappedChannelId, uploadedDocs);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Fatal error occurred uploading message. {ImportErrorMessage}", ex.Message);
        }
    }

    /// <summary>
    /// Process the file messages
    /// </summary>
    /// <param name="args"></param>
    public void ProcessChatMessages(MicrosoftTeamChannelMessageArgs args, bool isTeamFinalized)
    {
        // Kept outside the try block so the finally block can flush buffered mappings; it stays
        // null until the channel's metadata list is resolved, and nothing is flushed before that.
        string metadataListItemId = null;
        try
        {
            ThrowIf.Argument.IsNull(args);

            // Get details from the channel
            var sourceName = string.Empty;
            var destinationMapping = string.Empty;
            if (args.ChannelDetails.TryGetValue(ChannelNameDisplay, out var displayName))
            {
                sourceName = displayName.ToString();
            }
            if (args.ChannelDetails.TryGetValue(ChannelNameId, out var channelId))
            {
                destinationMapping = channelId.ToString();
            }

            // Messages can only be posted to a channel that has a destination mapping; an unmapped
            // source name is logged and the whole call returns.
            if (!channelsReversed.TryGetValue(sourceName, out var mappedChannelId))
            {
                Logger.Warn("A mapped channel could not be found for source {0}", sourceName);
                return;
            }

            Configuration configuration = _configurationResolver.Configuration;

            List<string> chatIds = args.ChatIds;
            Guid groupId = args.GroupId;

            // Opens the local store of exported chat messages for this import; the entries are
            // filtered per chat id below.
            var dbAccess = DbAccessFactory.Create(configuration, typeof(InternalChatMessage), _importName,
                true, false, false);

            // Each source channel gets its own metadata list, named MigrationMetadataName followed
            // by the MD5 hash of the channel display name, so re-running a channel reuses the same
            // list.
            var channelSha1 = StringUtil.MD5(sourceName, false);

            var metadataListName = MigrationMetadataName + channelSha1;
            Logger.Debug("Using {0} and {1} for file messages list", sourceName, metadataListName);

            _teamMetadataManager.SetUpMetadata(metadataListName);
            metadataListItemId = _teamMetadataManager.GetMetadataIdByListTitle(metadataListName);

            // Loads the mappings already stored for this channel; a failure here rethrows into the
            // outer catch, and the channel is abandoned before any message is posted.
            SetupMessageHistoryMetadata(metadataListItemId);

            foreach (var chatId in chatIds)
            {
                // Entries are selected by import name, source channel name and chat id, so each
                // pass of this loop handles one chat thread.
                TableEntry[] entries = dbAccess.GetEntries(new Dictionary<string, object>
                {
                    { CoreConstants.COLUMN_NAME_USER_ID, _importName },
                    { CoreConstants.COLUMN_NAME_EXPORT_ID, sourceName },
                    { CoreConstants.COLUMN_NAME_IMPORT_RELATED_ID, chatId }
                }, false);

                var messages = new List<InternalChatMessage>();
                var replyMessages = new List<InternalChatMessage>();
                for (int i = 0; i < entries.Length; i++)
                {
                    var message = new InternalChatMessage(configuration, _importName);
                    // Entries that fail to load are skipped without a result.
                    if (message.Load(entries[i].Id))
                    {
                        // Remove mappings
                        var messageId = message.Id;
                        // A message whose id already has a stored mapping is not posted again; it
                        // gets an already-migrated result instead.
                        var alreadyMigrated = IsAlreadyExportedImport(messageId);
                        if (alreadyMigrated == false)
                        {
                            // Messages are split into roots and replies so that every root in the
                            // chat is posted, and its destination id recorded, before any reply
                            // looks up its parent.
                            if (message.ReplyToId == null)
                            {
                                messages.Add(message);
                            }
                            else
                            {
                                replyMessages.Add(message);
                            }
                        }
                        else
                        {
                            // Save result message as this message is already migrated
                            ItemResult.SaveChatMessageImportResult(configuration, _userStatistics, messageId, _importName,
                                MessageAlreadyMigratedWarning, null, (int)HttpStatusCode.Created);
                        }
                    }
                }

                foreach (var message in messages)
                {
                    var messageId = message.Id;
                    try
                    {
                        var mappedBuilder = TeamsToTeamsChatMessageBuilder.BuildMessage(configuration, _importName, message, _graphHelper.Users.AllUsers, true);

                        // A finalized team cannot take migration-mode posts, so the message is
                        // only given a result that names the completed destination.
                        if (isTeamFinalized)
                        {
                            // Team is finalized, we just skip the message
                            ItemResult.SaveChatMessageImportResult(configuration, _userStatistics, message.Id,
                                _importName,
                                TeamMessagesCompleted + destinationMapping, null,
                                (int)HttpStatusCode.InternalServerError);
                        }
                        else
                        {
                            // Import the message to mapped channel id
                            var chatMessageResult = _graphHelper.Teams.CreateChannelMessageInMigrationMode(groupId, mappedChannelId, mappedBuilder, false);
                            var destinationMessageId = chatMessageResult.Id;
                            SaveMessageMetadata(messageId, destinationMessageId);

                            // Add it to our processed list
                            _adjustedMessageToReplyMappings.Add(messageId, destinationMessageId);
                            ItemResult.SaveChatMessageImportResult(configuration, _userStatistics, message.Id, _importName,
                                ItemClassType.ITEM_MESSAGE_EXPORT, null, (int)HttpStatusCode.OK);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Failed to migrate message with resolved display names: " + ex.Message);
                        ItemResult.SaveChatMessageImportResult(configuration, _userStatistics, message.Id, _importName, ItemClassType.ITEM_MESSAGE_EXPORT, ex, (int)HttpStatusCode.InternalServerError);
                    }
                }

                // Replies run after all roots of the same chat id, so parents posted in this pass
                // are already in the in-memory lookup.
                foreach (var message in replyMessages)
                {
                    var messageId = message.Id;
                    try
                    {
                        var mappedBuilder = TeamsToTeamsChatMessageBuilder.BuildMessage(configuration, _importName, message, _graphHelper.Users.AllUsers, true);

                        if (isTeamFinalized)
                        {
                            // Team is finalized, we just skip the message
                            ItemResult.SaveChatMessageImportResult(configuration, _userStatistics, message.Id, _importName,
                                TeamMessagesCompleted + destinationMapping, null,
                                (int)HttpStatusCode.InternalServerError);
                        }
                        else
                        {
                            // Import the message to mapped channel id
                            if (_adjustedMessageToReplyMappings.TryGetValue(mappedBuilder.ReplyToId, out var adjustedReplyTo))
                            {
                                mappedBuilder.ReplyToId = adjustedReplyTo;
                            }
                            else
                            {
                                var existingParent = _existingMappings.FirstOrDefault(x => x.TeamMetadataItemType == TeamMetadataItemType.Message
                                    && string.Equals(x.TeamMetadataSourceId, mappedBuilder.ReplyToId, StringComparison.InvariantCultureIgnoreCase));
                                if (existingParent != null)
                                {
                                    mappedBuilder.ReplyToId = existingParent.TeamMetadataDestinationId;
                                }
                            }

                            // The flag passed here is true for replies, where the root post passes
                            // false.
                            var chatMessageResult = _graphHelper.Teams.CreateChannelMessageInMigrationMode(groupId, mappedChannelId, mappedBuilder, true);

                            var destinationMessageId = chatMessageResult.Id;
                            SaveMessageMetadata(messageId, destinationMessageId);

                            ItemResult.SaveChatMessageImportResult(configuration, _userStatistics, message.Id, _importName,
                                ItemClassType.ITEM_MESSAGE_EXPORT, null, (int)HttpStatusCode.OK);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Failed to migrate message with resolved display names: " + ex.Message);
                        ItemResult.SaveChatMessageImportResult(configuration, _userStatistics, message.Id, _importName, ItemClassType.ITEM_MESSAGE_EXPORT, ex, (int)HttpStatusCode.InternalServerError);
                    }
                }
            }

            // All message mappings collected across every chat id are written in one update at the
            // end. If an exception escapes before this line, the outer catch logs it and the
            // finally block saves the queued mappings and clears the buffer.
            _teamMetadataManager.UpdateMetadata(metadataListItemId, _adjustedMappings, false);
            _adjustedMappings.Clear();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Fatal error occurred uploading message. " + ex.Message);
        }
        finally
        {
            // When an exception escaped before the normal flush, mappings buffered so far are
            // still saved, provided the list id was resolved. A failure to save is logged, and the
            // buffer is always cleared so the next call starts empty.
            if (_adjustedMappings.Count > 0 && metadataListItemId != null)
            {
                try
                {
                    _teamMetadataManager.UpdateMetadata(metadataListItemId, _adjustedMappings, false);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to save message mappings. " + ex.Message);
                }
            }
            _adjustedMappings.Clear();
        }
    }

    /// <summary>
    /// Process uploaded document permissions for a channel
    /// </summary>
    /// <param name="o365GroupId"></param>
    /// <param name="mappedChannelId"></param>
    /// <param name="uploadedDocuments"></param>
    private void ProcessUploadedDocumentPermissions(Guid o365GroupId, string mappedChannelId, List<UploadedDocument> uploadedDocuments)
    {
        // Runs only when exactly one document was uploaded and it did not already exist; for zero
        // or several documents, nothing is posted.
        if (uploadedDocuments != null && uploadedDocuments.Count == 1)
        {
            var uploadedDocument = uploadedDocuments.First();
            if (uploadedDocument.IsExist == false)
            {
                Logger.Debug("Starting only get file system info");
                // The HTML body places a fixed attachment tag and the document URI between two
                // fixed text fragments.
                var sendMessage = new ChatMessage
                {
                    Body = new ItemBody
                    {
                        Content =
                            "New file upload permissions check:<attachment id=\"fe373c38f234402086d757be86a001c4\"></attachment>" +
                            uploadedDocuments.FirstOrDefault()?.DocumentUri + "File upload permissions check.",
                        ContentType = BodyType.Html
                    }
                };
                try
                {
                    // The message is posted to the mapped destination channel; success or failure
                    // is recorded against the uploaded document, and a failure does not propagate.
                    _graphHelper.Teams.CreateChannelMessage(o365GroupId, mappedChannelId, sendMessage);
                    Logger.Debug("End only get file system info");
                    ProcessUploadedDocumentSuccess(uploadedDocument, null);
                }
                catch (Exception f)
                {
                    ProcessUploadedDocumentSuccess(uploadedDocument, f);
                    Logger.Error(f, "Failed to create channel message with attachment.");
                }
            }
            else
            {
                Logger.Debug("File has already been created.");
                return;
            }
        }
        else
        {
            Logger.Debug("Skipping unique upload chat message due to no documents uploaded.");
        }
    }

    /// <summary>
    /// Process the uploaded document success
    /// </summary>
    /// <param name="uploadedDocument"></param>
    /// <param name="exception"></param>
    private void ProcessUploadedDocumentSuccess(UploadedDocument uploadedDocument, Exception exception)
    {
        // An export result of OK is saved in both cases; only the import result differs, carrying
        // the exception and an InternalServerError status when the post failed.
        if (exception != null)
        {
            ItemResult.SaveOtherExportResult(_configurationResolver.Configuration, _userStatistics, uploadedDocument.Id, _importName, ItemClassType.ITEM_OTHER_SHAREPOINT_DRIVE, null, (int)HttpStatusCode.OK, null);
            ItemResult.SaveOtherImportResult(_configurationResolver.Configuration, _userStatistics, uploadedDocument.Id, _importName, ItemClassType.ITEM_OTHER_SHAREPOINT_DRIVE, exception, (int)HttpStatusCode.InternalServerError);
        }
        else
        {
            ItemResult.SaveOtherExportResult(_configurationResolver.Configuration, _userStatistics, uploadedDocument.Id, _importName, ItemClassType.ITEM_OTHER_SHAREPOINT_DRIVE, null, (int)HttpStatusCode.OK, null);
            ItemResult.SaveOtherImportResult(_configurationResolver.Configuration, _userStatistics, uploadedDocument.Id, _importName, ItemClassType.ITEM_OTHER_SHAREPOINT_DRIVE, null, (int)HttpStatusCode.OK);
        }
    }

    /// <summary>
    /// Add the channel here
    /// </summary>
    /// <param name="channelModel"></param>
    /// <param name="internalO365Group"></param>
    /// <param name="teamsStateMapping"></param>
    private void CreateChannel(ChannelModel channelModel, InternalO365Group internalO365Group, Dictionary<string, ChannelModel> teamsStateMapping)
    {
        // Adds the channel to the state mapping under its display name. When it differs from the
        // target team's primary channel, it either stays as a separate channel or is renamed to
        // the primary's name. Dictionary.Add throws if that name is already mapped.
        var primaryChannel = internalO365Group.Team.Channels.FirstOrDefault(x => x.IsPrimary);

        // The local export will always include a primary display name
        if (primaryChannel == null)
        {
            // Without a primary channel in the target, the source channel is mapped under its own
            // name unchanged.
            teamsStateMapping.Add(channelModel.DisplayName, channelModel);
            return;
        }

        // A source channel with the same name as the primary, ignoring case, maps directly.
        if (string.Equals(primaryChannel.DisplayName, channelModel.DisplayName, StringComparison.OrdinalIgnoreCase))
        {
            teamsStateMapping.Add(channelModel.DisplayName, channelModel);
            return;
        }

        // Migration mode depends on direct migration being on and the team not yet finalized; the
        // helper decides from that and both names whether a renamed primary stays a separate
        // channel.
        var isMigrationModeTeam = O365GroupHelper.IsMigrationModeTeam(
            _configurationResolver.Configuration.TeamsDirectMigration,
            _isDirectMigrationFinalized);

        if (O365GroupHelper.ShouldCreateRenamedPrimaryAsChannel(
            channelModel.DisplayName,
            primaryChannel.DisplayName,
            false,
            isMigrationModeTeam))
        {
            Logger.Warn("The source channel that holds the new display name is a shared channel. Cloud Migrate will create the channel as a standard channel with an original display name to prevent a conflict." + Environment.NewLine +
                "─────Channel With New Display Name: {0}" + Environment.NewLine +
                "─────Primary Channel With Old Display Name in Target Tenant: {1}", channelModel.DisplayName, primaryChannel.DisplayName);
            teamsStateMapping.Add(channelModel.DisplayName, channelModel);
            return;
        }

        // Otherwise the source channel takes the primary's display name, the channel is updated in
        // Graph under that name, and it is mapped under the primary's name. For example, source
        // "News" against primary "General" becomes "General".
        Logger.Debug("Renaming primary channel {1} to channel {0}.", channelModel.DisplayName, primaryChannel.DisplayName);
        channelModel.DisplayName = primaryChannel.DisplayName;
        _graphHelper.Teams.UpdateGroupChannel(internalO365Group.GroupId, channelModel.Id, channelModel, true);
        teamsStateMapping.Add(channelModel.DisplayName, channelModel);
        return;
    }

    /// <summary>
    /// Checks whether the member is not yet listed as an owner in the given list
    /// </summary>
    /// <param name="item"></param>
    /// <param name="members"></param>
    /// <returns></returns>
    private static bool IsOwnerMissing(ChannelMemberModel item, List<ChannelMemberModel> members)
    {
        // True only when both arguments are non-null and no entry in the list has the same
        // non-empty user id and a role containing "owner"; a null item or list gives false.
        return item != null && members != null &&
               !members.Any(x => x != null && !string.IsNullOrEmpty(x.UserId) && x.UserId.Equals(item.UserId) && x.Roles.Contains("owner"));
    }

    /// <summary>
    /// Checks whether the team exists for the group
    /// </summary>
    /// <param name="id"></param>
    private bool CheckGroupTeamExists(Guid id)
    {
        try
        {
            // Returns false both when the lookup returns nothing and when Graph raises an OData
            // error with status 404; other errors propagate.
            var team = _graphHelper.Teams.GetTeam(id, [HttpStatusCode.NotFound]);

            return team != null;
        }
        catch (ODataError ex) when (404.Equals(ex.ResponseStatusCode))
        {
            return false;
        }
    }

    /// <summary>
    /// Throttle to wait for a team
    /// </summary>
    /// <param name="id"></param>
    /// <exception cref="MicrosoftGroupTeamException"></exception>
    private void ThrottleWaitToCheckTeamChannel(Guid id)
    {
        // Polls the group's drive and conversations until both respond or the configured timeout,
        // in milliseconds, has passed, and throws when the timeout is reached first.
        var teamChannelFound = false;
        var conversationsChannelsFound = false;
        var stopWatch = new Stopwatch();
        stopWatch.Start();

        _userStatistics.UpdateStatus("Checking unified team and conversations channels have been created", MigrationState.Success);
        // The elapsed time is checked only at the top of each pass, and each unsuccessful pass
        // ends with a one-minute wait. For example, a timeout of 300000 allows passes starting
        // near 0, 60, 120, 180 and 240 seconds, plus the time taken by the Graph calls.
        while (stopWatch.Elapsed < TimeSpan.FromMilliseconds(_configurationResolver.Configuration.Office365GroupTimeoutCheck))
        {
            // Check the primary channel exists
            var driveItem = _graphHelper.Groups.GetGroupDrive(id, [HttpStatusCode.NotFound]);

            if (driveItem != null)
            {
                conversationsChannelsFound = true;
                Logger.Debug("Primary channel exists");
            }

            // Check the conversations
            var conversations = _graphHelper.Groups.GetGroupConversations(id, 1, [HttpStatusCode.NotFound]);

            if (conversations != null)
            {
                teamChannelFound = true;

                // Wait 5 seconds between checks as there is a lag between primary channel and team providing folder
                Thread.CurrentThread.Join(5000);
                Logger.Debug("Conversations have been found");
            }
            if (teamChannelFound && conversationsChannelsFound)
                break;

            // Wait a minute
            Thread.CurrentThread.Join(60000);
        }

        stopWatch.Stop();

        if (teamChannelFound && conversationsChannelsFound)
            return;

        var missingItem = !conversationsChannelsFound
            ? "Document (primary) and conversations (team) channels"
            : "Conversations (team) channel";
        missingItem = !teamChannelFound ? missingItem : "Document (primary) channel";
        throw new MicrosoftGroupTeamException("Primary channel exceeded migration timeout " + missingItem + " not found");
    }

    /// <summary>
    /// Add missing owners and members to the target group
    /// </summary>
    /// <param name="internalO365Group"></param>
    private void RemoveAdminFromExistingGroup(InternalO365Group internalO365Group)
    {
        // Reconciles the exported member list with the target group: reads current owners and
        // members when the group already exists, adds each missing member or owner by Graph id,
        // and reports one result per member. Nothing happens when the group has no exported
        // members.
        var existingMembers = new List<InternalSystemGroupMember>();
        var prepareType = internalO365Group.Members?.Count > 0;

        // Target members are listed only when the group exists in the destination or its id is in
        // migration history and there are members to compare; otherwise every exported member is
        // treated as missing.
        if (internalO365Group.GroupExistsInDestination || internalO365Group.GroupIdExistsInMigrationHistory)
        {
            Logger.Debug("Listing group members from target.");
            if (prepareType)
            {
                Logger.Debug("Using existing group.");
                existingMembers = _graphHelper.Groups.GetGroupOwnerMembers(internalO365Group.GroupId);
                Logger.Debug("List from target count {GrouopSource}", existingMembers.Count);
            }
        }

        if (prepareType)
        {
            Logger.Debug("Adding missing owners and members to the group {InternalSystemGroupName}, counts {InternalSystemGroupCount}",
                internalO365Group.Name, internalO365Group.Members.Count);

            _userStatistics.UpdateStatus("Adding missing team members and owners to group", MigrationState.Success);

            var batchLog = new List<BatchResult>();
            var adminExistsInExport = false;
            // Outside direct migration, the admin is queued in the shared static cleanup list as
            // an added owner, unless the admin is already an owner in the target or is already
            // queued as an owner for removal.
            if (!_configurationResolver.Configuration.TeamsDirectMigration)
            {
                adminExistsInExport = AdminExistsInExport(existingMembers);

                if (_graphHelper.Users.AllUsers.TryGetValue(_configurationResolver.AdminUserName, out var user) &&
                    !adminExistsInExport &&
                    !O365GroupHelper.PermissionsToRemove.Any(x =>
                        x.Email.Equals(_configurationResolver.AdminUserName, StringComparison.OrdinalIgnoreCase) &&
                        x.PermissionsAdded.Contains("owner")))
                {
                    O365GroupHelper.PermissionsToRemove.Add(new GroupCleanup
                    {
                        Email = _configurationResolver.AdminUserName,
                        GroupId = internalO365Group.GroupId,
                        ActiveDirectoryUserId = user.UniqueId,
                        IsExport = false,
                        PermissionsAdded = ["owner"],
                    });
                }

                // Every non-export cleanup entry, including ones queued earlier by other groups,
                // is turned into one pseudo-member per recorded permission, so those emails and
                // roles take part in the existing-member comparison below.
                if (O365GroupHelper.PermissionsToRemove.Count > 0)
                {
                    foreach (var permission in O365GroupHelper.PermissionsToRemove.Where(x => x.IsExport == false))
                    {
                        foreach (var permissionAdded in permission.PermissionsAdded)
                        {
                            existingMembers.Add(new InternalSystemGroupMember()
                            {
                                MemberId = permission.Email,
                                GroupId = internalO365Group.GroupId.ToString(),
                                MemberType = permissionAdded
                            });
                        }
                    }
                }
            }

            // A stop request is checked before each member, so a stop leaves earlier members added
            // and unreported, because the results batch is only processed after the loop.
            foreach (var member in internalO365Group.Members)
            {
                if (Controller.Stop) throw new MicrosoftGroupTeamException(ManualStop);

                var memberEmail = member.MemberId;
                // The member's email is passed through domain replacement, and the replaced
                // address is used for the lookups and the item id.
                DomainReplacer.ReplaceDomainAddreses(ref memberEmail, DomainReplacementType.None, _configurationResolver.Configuration, null);

                Logger.Debug("Checking if {0} or {1} exists in mapping.", member.MemberId, memberEmail);

                // Members are matched on an item id built from group id, member id, role and
                // status. The same member with a different role gives a different id and is
                // treated as missing.
                var memberItemId = GroupHelper.GetGroupMemberItemId(internalO365Group.GroupId.ToString(), memberEmail, member.MemberType, member.MemberStatus, true);
                Func<InternalSystemGroupMember, bool> checkMember = a => GroupHelper.GetGroupMemberItemId(internalO365Group.GroupId.ToString(), a.MemberId, a.MemberType, a.MemberStatus, true).Equals(memberItemId, StringComparison.OrdinalIgnoreCase);

                if (!existingMembers.Any(checkMember))
                {
                    try
                    {
                        Logger.Debug("Attempting to add {0} with role: {1}", memberEmail, member.MemberType);
                        UserGroupDetailed foundUser = null;
                        if (!string.IsNullOrEmpty(memberEmail))
                        {
                            // A user is found by cache key first, then by user principal name
                            // ignoring case; an empty email skips the lookup and is reported as a
                            // missing user.
                            foundUser = _graphHelper.Users.AllUsers.ContainsKey(memberEmail)
                            ? _graphHelper.Users.AllUsers[memberEmail] :
                            _graphHelper.Users.AllUsers.Values.FirstOrDefault(n => n.UserPrincipalName?.Equals(memberEmail, StringComparison.OrdinalIgnoreCase) ?? false);
                        }

                        if (foundUser != null)
                        {
                            Logger.Debug("Found user from list {User}", memberEmail);
                            Logger.Debug("Found user with internal id {User} and graph guid {GraphGuid}", memberEmail, foundUser.UniqueId);

                            if (!string.IsNullOrEmpty(foundUser.UniqueId))
                            {
                                // Members are added with the member call, while "owner" and
                                // "admin" roles, ignoring case, are added as owners.
                                if ("member".Equals(member.MemberType, StringComparison.OrdinalIgnoreCase))
                                {
                                    _graphHelper.Groups.AddGroupMember(internalO365Group.GroupId, foundUser.UniqueId);
                                }
                                else if ("owner".Equals(member.MemberType, StringComparison.OrdinalIgnoreCase) || "admin".Equals(member.MemberType, StringComparison.OrdinalIgnoreCase))
                                {
                                    // If the member is the admin user and they were already added as a member implicitly when creating the group, this will fail; handle this by skipping the owner assignment
                                    if (_configurationResolver.AdminUserName.Equals(foundUser.Email, StringComparison.OrdinalIgnoreCase) && adminExistsInExport)
                                        continue;

                                    _graphHelper.Groups.AddGroupOwner(internalO365Group.GroupId, foundUser.UniqueId);
                                }

                                Logger.Debug("Add migration result for {0} with added ID {1}", memberEmail, memberItemId);
                                batchLog.Add(new BatchResult(memberItemId, (int)HttpStatusCode.OK, SuccessMessage, null, null));
                            }
                        }
                        else
                        {
                            Logger.Warn("Failed to add member to group due to user not existing: {member}", member);
                            // A user missing from the cache is reported with an
                            // InternalServerError result naming the email, or "No User" when the
                            // email is empty.
                            batchLog.Add(new BatchResult(memberItemId, (int)HttpStatusCode.InternalServerError, ItemClassType.ITEM_GROUP_MEMBER_EXPORT, string.IsNullOrEmpty(memberEmail) ? "No User" : "Email Address: " + memberEmail));
                        }  // User was not found
                    }
                    catch (Exception ex_groupAdd)
                    {
                        Logger.Error(ex_groupAdd, "Failed to add membership owner to mapping.");
                        batchLog.Add(new BatchResult(memberItemId, (int)HttpStatusCode.InternalServerError, ItemClassType.ITEM_GROUP_MEMBER_EXPORT, ex_groupAdd.Message));
                    }
                }
                else
                {
                    Logger.Debug("Member: {0} already exists in mapping with ID {1}", memberEmail, memberItemId);
                    // Members already present are reported with a Created status and a skip
                    // message, not added again.
                    batchLog.Add(new BatchResult(memberItemId, (int)HttpStatusCode.Created, ItemClassType.ITEM_GROUP_MEMBER_SKIP, SkipMessageAlreadyExists));
                }

                O365GroupHelper.CheckRemoveAdmin(false, internalO365Group.GroupId, existingMembers);
            }

            // With no results to report, the team update and result processing are skipped.
            if (batchLog.Count <= 0)
                return;

            if (_userProfile.ObjectType == UserType.MicrosoftTeam)
            {
                ProcessTeamUpdate(internalO365Group);
            }

            if (!_configurationResolver.Configuration.IsMultipleSourceAllowed)
            {
                // The list is walked from the end so RemoveAt does not shift entries not yet
                // visited. For example, ids [x, y, x] add x at index 2 and y at index 1, then drop
                // index 0, so the later x stays, and a later call repeating x drops it too.
                for (var i = batchLog.Count - 1; i >= 0; i--)
                {
                    var msg = batchLog[i];
                    if (_exportIdHashCodes.Add(msg.Id) == false)
                    {
                        // Remove it as it exists!
                        batchLog.RemoveAt(i);
                    }
                }
            }

            ItemResultsHelper.ProcessResults(_configurationResolver.Configuration, null, _userStatistics, batchLog.ToArray(), MessageType.GROUP_MEMBER_MIGRATION, null, _importName, false, false, true);
        }
    }

    /// <summary>
    /// Determines whether the owner is the additional removal user i.e. 365 domain admin after group creation
    /// </summary>
    /// <param name="existingMappings"></param>
    /// <returns></returns>
    private bool AdminExistsInExport(List<InternalSystemGroupMember> existingMappings)
    {
        // True only when a member id equals the admin user name, ignoring case, and its type
        // equals the OWNER role; a null list gives false.
        if (existingMappings == null)
        {
            return false;
        }

        return existingMappings.Any(n =>
            !string.IsNullOrEmpty(n?.MemberId) && n.MemberId.Equals(_configurationResolver.AdminUserName, StringComparison.OrdinalIgnoreCase) &&
            ChannelMemberRoleType.OWNER.Equals(n.MemberType));
    }

    /// <summary>
    /// Update a team with extended settings in graph
    /// </summary>
    /// <param name="internalO365Group"></param>
    private void UpdateTeam(InternalO365Group internalO365Group)
    {
        try
        {
            // Copies display name, description and any settings groups present on the exported
            // team into a new Graph team object and updates the target team. A group with no team
            // data does nothing, and any failure is logged rather than thrown.
            if (internalO365Group?.Team == null)
                return;

            // Validate .GuestSettings, .MemberSettings, .MessagingSettings, .FunSettings
            // Parse from string back to our Settings model
            var team = new Team
            {
                DisplayName = internalO365Group.Team.DisplayName,
                Description = internalO365Group.Team.Description,
            };

            // Each settings group is copied only when present, so absent groups are left out of
            // the update request.
            if (internalO365Group.Team.GuestSettings != null)
                team.GuestSettings = new TeamGuestSettings
                {
                    AllowCreateUpdateChannels = internalO365Group.Team.GuestSettings.AllowCreateUpdateChannels,
                    AllowDeleteChannels = internalO365Group.Team.GuestSettings.AllowDeleteChannels
                };

            if (internalO365Group.Team.MemberSettings != null)
                team.MemberSettings = new TeamMemberSettings
                {
                    AllowAddRemoveApps = internalO365Group.Team.MemberSettings.AllowAddRemoveApps,
                    AllowCreateUpdateChannels = internalO365Group.Team.MemberSettings.AllowCreateUpdateChannels,
                    AllowCreateUpdateRemoveConnectors = internalO365Group.Team.MemberSettings.AllowCreateUpdateRemoveConnectors,
                    AllowCreateUpdateRemoveTabs = internalO365Group.Team.MemberSettings.AllowCreateUpdateRemoveTabs,
                    AllowDeleteChannels = internalO365Group.Team.MemberSettings.AllowDeleteChannels,
                };

            if (internalO365Group.Team.MessagingSettings != null)
                team.MessagingSettings = new TeamMessagingSettings
                {
                    AllowChannelMentions = internalO365Group.Team.MessagingSettings.AllowChannelMentions,
                    AllowOwnerDeleteMessages = internalO365Group.Team.MessagingSettings.AllowOwnerDeleteMessages,
                    AllowTeamMentions = internalO365Group.Team.MessagingSettings.AllowTeamMentions,
                    AllowUserDeleteMessages = internalO365Group.Team.MessagingSettings.AllowUserDeleteMessages,
                    AllowUserEditMessages = internalO365Group.Team.MessagingSettings.AllowUserEditMessages
                };
            if (internalO365Group.Team.FunSettings != null)
            {
                // The exported Giphy rating is parsed by name; UnknownFutureValue is replaced with
                // Moderate. When parsing fails, the rating sent is the enum's default value.
                if (Enum.TryParse(
                    internalO365Group.Team.FunSettings.GiphyContentRating,
                    out GiphyRatingType parsedRating) && parsedRating == GiphyRatingType.UnknownFutureValue)
                {
                    Logger.Warn("Team FunSettings GiphyContentRating {originalRating} is not supported. Using less restrictive setting.", parsedRating);
                    parsedRating = GiphyRatingType.Moderate;
                }

                team.FunSettings = new TeamFunSettings
                {
                    AllowCustomMemes = internalO365Group.Team.FunSettings.AllowCustomMemes,
                    AllowGiphy = internalO365Group.Team.FunSettings.AllowGiphy,
                    AllowStickersAndMemes = internalO365Group.Team.FunSettings.AllowStickersAndMemes,
                    GiphyContentRating = parsedRating
                };
            }

            _graphHelper.Teams.UpdateTeam(internalO365Group.GroupId, team);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to update settings for team {0}", ex.Message);
        }
    }

    /// <summary>
    /// Setup the message metadata
    /// </summary>
    /// <param name="metadataListId"></param>
    private void SetupMessageHistoryMetadata(string metadataListId)
    {
        try
        {
            // The previous mappings list is cleared before it is replaced with the rows read from
            // the channel's list; a read failure is logged and rethrown so message import does not
            // continue without them.
            if (_existingMappings != null && _existingMappings.Any())
            {
                _existingMappings.Clear();
            }
            _existingMappings = _teamMetadataManager.GetMetadataItems(metadataListId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to setup message metadata properly - re-import may contain mistakes .");
            throw;
        }
    }

    /// <summary>
    /// Save the metadata to the display name / destinations
    /// </summary>
    /// <param name="sourceId"></param>
    /// <param name="destinationId"></param>
    private void SaveMessageMetadata(string sourceId, string destinationId)
    {
        // Only queues a Message-type mapping in memory; it reaches the metadata list when
        // ProcessChatMessages flushes the buffer.
        _adjustedMappings.Add(new TeamMetadataEntry
        {
            TeamMetadataSourceId = sourceId,
            TeamMetadataDestinationId = destinationId,
            TeamMetadataItemType = TeamMetadataItemType.Message
        });
    }

    /// <summary>
    /// Determines whether to map message or not
    /// </summary>
    /// <param name="exportId"></param>
    /// <returns></returns>
    private bool IsAlreadyExportedImport(string exportId)
    {
        // Looks only at mappings loaded at the start of the call, comparing source ids
        // case-insensitively, so messages posted during the same call are not seen here.
        return _existingMappings.Any(x => x.TeamMetadataItemType == TeamMetadataItemType.Message
                                               && string.Equals(x.TeamMetadataSourceId, exportId, StringComparison.InvariantCultureIgnoreCase));
    }
}
