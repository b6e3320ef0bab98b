/*
 * Imports saved Teams channel tabs into the channels of a destination group, keyed by channel
 * name. The constructor finds the group's SharePoint site and builds a metadata manager on it.
 * ImportTeamChannelTabs then reads the stored source-to-destination tab id pairs from that site
 * into _metadataDestinations. For each exported tab id it loads the saved tab, then either updates
 * the tab an earlier run created or builds and adds a new one. New pairs gather in _metadataSource
 * and are written back in one batch at the end. Errors after a tab loads are caught and counted,
 * so one bad tab does not stop the rest.
 */
using System.Linq;
using MelveVia.Grpc.Common;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.O365Group.TeamsMetadata;
using HtmlAgilityPack;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

public class TeamChannelTabImporter : ITeamChannelTabImporter
{
    private static readonly Logger Logger = LogManager.GetLogger("MelveVia.Migrate.SharePoint.O365Group.TeamChannelTabImporter");
    private readonly IGraphConfigurationResolver _graphConfigurationResolver;
    private readonly IGraphService _graphService;
    private readonly IUserStatistics _userStatistics;
    private readonly ITeamMetadataManager _teamsMetadataManager;
    private readonly ITeamChannelTabBuilder _builder;
    private readonly string? _userId;
    private readonly string _destinationGroupUrl;

    /// <summary>
    /// The same title is used to create, find and write the list, so every run reads the pairs that
    /// earlier runs stored.
    /// </summary>
    private const string TabMetadataListTitle = "MigrationChannelTabMetadata";
    private string _siteCollectionUrl;
    /// <summary>
    /// Pairs read from the site at the start of an import; these are only ever read.
    /// </summary>
    private List<TeamMetadataEntry> _metadataDestinations = [];
    /// <summary>
    /// Pairs created during the current import; only these are written back, so stored pairs are
    /// not sent again.
    /// </summary>
    private List<TeamMetadataEntry> _metadataSource = [];

    /// <summary>
    /// The destination group Id must parse as a Guid, or the constructor throws before any metadata
    /// manager is built.
    /// </summary>
    public TeamChannelTabImporter(Configuration configuration, IUserStatistics statistics, UserConfiguration userConfiguration, string destinationGroupId, IGraphService graphService, IOneDriveCsom oneDriveCsom)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(statistics, nameof(statistics));
        ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
        ThrowIf.Argument.IsEmpty(userConfiguration.ImportName, nameof(userConfiguration.ImportName));
        ThrowIf.Argument.IsEmpty(destinationGroupId, nameof(destinationGroupId));
        ThrowIf.Argument.IsNull(graphService, nameof(graphService));
        ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));
        _userStatistics = statistics;
        _userId = userConfiguration.ImportName;
        // Despite its name, this holds the group id string, which is passed as the team id to
        // every channel and tab call.
        _destinationGroupUrl = destinationGroupId;
        _graphConfigurationResolver = new GraphConfigurationResolver(configuration, Direction.Importing);
        _graphService = graphService;
        // The builder uses the import-direction configuration, so document lookups resolve against
        // the target side.
        _builder = new TeamChannelTabBuilder(_graphConfigurationResolver.Configuration, _userId);
        var id = new Guid(destinationGroupId);
        // The metadata manager works against the destination group's SharePoint site, found from
        // the group Id.
        var siteCollectionUrl = _graphService.Groups.GetO365GroupSharePointUrl(id);
        _teamsMetadataManager = new TeamMetadataManager(_graphService, oneDriveCsom, siteCollectionUrl);
    }

    /// <summary>
    /// Creates each exported tab in the destination channel of the same name, or updates the tab an
    /// earlier run created; the source-to-destination tab ids are kept in the group site's state
    /// list, so a rerun adds no second tab.
    /// </summary>
    public void ImportTeamChannelTabs(List<string> exportedChannelTabIds)
    {
        // The list is set up before its id is looked up, so a first run against a new site still
        // finds it.
        _teamsMetadataManager.SetUpMetadata(TabMetadataListTitle);
        var metadataListId = _teamsMetadataManager.GetMetadataIdByListTitle(TabMetadataListTitle);
        _metadataDestinations = _teamsMetadataManager.GetMetadataItems(metadataListId);
        // Cleared on each call so pairs from an earlier call are not written a second time.
        _metadataSource = [];

        foreach (var tabId in exportedChannelTabIds)
        {
            var srcTab = new InternalTeamChannelTab(_graphConfigurationResolver.Configuration, _userId);
            // A tab that cannot be loaded is only logged, and neither counter moves, unlike a
            // missing channel, which counts as a failure.
            if (!srcTab.Load(tabId))
            {
                Logger.Warn("Exported channel tab {0} was not found", tabId);
                continue;
            }

            try
            {
                var channel = _graphService.Teams.GetChannelByName(_destinationGroupUrl, srcTab.ChannelName);
                if (channel == null || string.IsNullOrEmpty(channel.Id))
                {
                    Logger.Warn("Destination channel {0} of tab {1} was not found", srcTab.ChannelName, srcTab.DisplayName);
                    _userStatistics.OtherImportFailure++;
                    continue;
                }

                var destTabId = GetDestinationValueByTypeAndSource(srcTab.Id, TeamMetadataItemType.Tab);
                // With no stored pair the Graph lookup is skipped; if the lookup returns null, the
                // code falls through and creates a new tab.
                var destTeamsTab = string.IsNullOrEmpty(destTabId) ? null : _graphService.Teams.GetTeamTabDetails(_destinationGroupUrl, channel.Id, destTabId);
                if (destTeamsTab != null)
                {
                    var destTab = _builder.BuildInternalTeamChannelTab(destTeamsTab, srcTab.ChannelName);
                    // An existing tab counts as a success whether or not an update was needed.
                    if (DestinationTabRequiresUpdate(srcTab, destTab))
                    {
                        _graphService.Teams.UpdateTeamChannelTab(_builder.BuildTeamsTabUpdate(srcTab, destTab), _destinationGroupUrl, channel.Id);
                    }

                    _userStatistics.OtherImportSuccess++;
                    continue;
                }

                var teamsTab = _builder.BuildTeamsTab(srcTab);
                if (teamsTab == null)
                {
                    // The tab's document has not been migrated (yet), so there is nothing to point at.
                    Logger.Warn("Channel tab {0} has no migrated content and is skipped", srcTab.DisplayName);
                    // A skipped tab moves neither the success nor the failure counter.
                    continue;
                }

                var created = _graphService.Teams.AddTeamChannelTab(teamsTab, _destinationGroupUrl, channel.Id);
                // The destination id comes from the tab Graph returned, which is what the next run
                // finds in _metadataDestinations.
                _metadataSource.Add(new TeamMetadataEntry
                {
                    TeamMetadataSourceId = srcTab.Id,
                    TeamMetadataDestinationId = created.Id,
                    TeamMetadataItemType = TeamMetadataItemType.Tab
                });
                _userStatistics.OtherImportSuccess++;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error importing channel tab {0}", srcTab.DisplayName);
                _userStatistics.OtherImportFailure++;
            }
        }

        // The list is written only when this run created at least one tab.
        if (_metadataSource.Count > 0)
        {
            _teamsMetadataManager.UpdateMetadata(metadataListId, _metadataSource);
        }
    }

    /// <summary>
    /// Decides if we need to update the destination tab
    /// </summary>
    /// <param name="srcTab">Source tab</param>
    /// <param name="destTab">Destination tab</param>
    /// <returns></returns>
    private bool DestinationTabRequiresUpdate(InternalTeamChannelTab srcTab, InternalTeamChannelTab destTab)
    {
        // Both checks run, and either difference sets the flag; e.g. equal names but website URLs
        // "a" and "b" still gives true.
        var result = false;
        if (srcTab.DisplayName != destTab.DisplayName)
        {
            result = true;
        }

        // With the null-conditional, a tab that has no configuration on either side compares null
        // to null and needs no update.
        if (srcTab.TabConfiguration?.WebsiteUrl != destTab.TabConfiguration?.WebsiteUrl)
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Looks up an existing value
    /// </summary>
    /// <param name="sourceValue"></param>
    /// <param name="sourceType"></param>
    /// <returns></returns>
    private string GetDestinationValueByTypeAndSource(string sourceValue, TeamMetadataItemType sourceType)
    {
        var value = string.Empty;
        // Both the type and the source id must match; if several entries match, the first one read
        // wins. With no match, an empty string is returned.
        var srcMetadata = _metadataDestinations.FirstOrDefault(d => d.TeamMetadataItemType == sourceType && d.TeamMetadataSourceId == sourceValue);

        if (srcMetadata != null)
        {
            value = srcMetadata.TeamMetadataDestinationId;
        }

        Logger.Trace("Team Channel Tab Importer Got Target Metadata {value} for {sourceValue} of type {sourceType}", value, sourceValue, sourceType);
        return value;
    }
}
