/*
 * Exports the tabs of every channel in a team. Each tab whose app id is on the allowed list is
 * re-read in full from Graph, turned into an InternalTeamChannelTab by TeamChannelTabBuilder and
 * saved. An export item result and a success or failure count are recorded in the user statistics.
 * Every built tab id is registered with the import monitor, and the monitor's stored ids are
 * processed once after all channels are done.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using Microsoft.Graph.Models;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

public class TeamChannelTabExporter : ITeamChannelTabExporter
{
    private readonly Configuration _configuration;
    private readonly IGraphService _graphService;
    private readonly ITeamChannelTabBuilder _builder;
    private readonly Logger _logger = LogManager.GetLogger("MelveVia.Migrate.SharePoint.O365Group.TeamChannelTabBuilder");
    private readonly UserConfiguration _userConfiguration;
    private readonly IUserStatistics _userStatistics;
    private readonly string? _userExportName;
    private readonly IImportMonitor _importMonitor;
    /// <summary>
    /// Holds Website plus all of _filteredTabExports; this is the list ExportTeamChannelTabs
    /// filters on.
    /// </summary>
    private readonly List<string> _filteredTabIds;
    private readonly List<string> _filteredTabExports;

    public TeamChannelTabExporter(Configuration configuration, IImportMonitor importMonitor, IUserStatistics userStatistics, UserConfiguration userConfiguration, string? userId, IGraphService graphService)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(importMonitor, nameof(importMonitor));
        ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
        ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        ThrowIf.Argument.IsNull(graphService, nameof(graphService));
        _configuration = configuration;
        _importMonitor = importMonitor;
        _userStatistics = userStatistics;
        _userConfiguration = userConfiguration;
        _graphService = graphService;
        // The Graph user cache is initialised for this user as soon as the exporter is built,
        // before any channel is read.
        _graphService.Users.InitialiseUsersCache(userId);
        _builder = new TeamChannelTabBuilder(_configuration, userId);
        _userExportName = _userStatistics.UserExportName;
        // only exported where we have code to deal with, Channel Links etc are not yet supported
        _filteredTabExports = new List<string>
        {
            TeamsTabAppIdConstants.FilesTab,
            TeamsTabAppIdConstants.OneNoteTab,
            TeamsTabAppIdConstants.WhiteboardTab,
            TeamsTabAppIdConstants.WordTab
        };

        _filteredTabIds = new List<string>
        {
            TeamsTabAppIdConstants.WebsiteTab
        };

        _filteredTabIds.AddRange(_filteredTabExports);
    }

    public void ExportTeamChannelTabs(Guid teamId)
    {
        foreach (var channel in _graphService.Teams.GetChannels(teamId))
        {
            foreach (var tab in _graphService.Teams.GetTeamChannelTabs(teamId, channel.Id))
            {
                var appId = tab.TeamsApp?.Id;
                // Tabs without an app, or with an app outside _filteredTabIds, are skipped without
                // a result entry or statistic.
                if (appId == null || !_filteredTabIds.Contains(appId))
                {
                    continue;
                }

                // The tab list carries no configuration, so each kept tab is fetched again.
                var fullTab = _graphService.Teams.GetTeamTabDetails(teamId.ToString(), channel.Id, tab.Id) ?? tab;
                // If the detail call returns null the list entry is used instead;
                // BuildInternalTeamChannelTab requires a non-empty channel name and throws
                // otherwise.
                var tabItem = BuildTeamChannelTab(fullTab, channel.DisplayName);
                if (tabItem != null)
                {
                    // The id is registered even when saving failed, since BuildTeamChannelTab
                    // returns the tab either way.
                    _importMonitor.CheckImport(tabItem.Id, 0, _userStatistics, MessageType.TeamChannelTab);
                }
            }
        }

        // Runs once after every channel, so the monitor sees the full set of tab ids for this
        // team.
        _importMonitor.ProcessStoredIds(_userStatistics, MessageType.TeamChannelTab);
    }

    private InternalTeamChannelTab? BuildTeamChannelTab(TeamsTab tab, string channelName)
    {
        var tabItem = _builder.BuildInternalTeamChannelTab(tab, channelName);

        if (tabItem != null)
        {
            // Both outcomes write an Information item result; a failure appends the text 500 to
            // the details instead of METADATA and counts towards OtherExportFailure.
            if (tabItem.Save(true))
            {
                var itemResult = ItemExporterBase.GetItemResultExport(_configuration, tabItem.Id, _userConfiguration.ImportName, MessageType.Information);
                itemResult.Details = $"Exported Teams and Channels tab {tab.DisplayName} for user {_userExportName}\n\nMETADATA";
                itemResult.Save(true);
                _userStatistics.OtherExportSuccess++;
            }
            else
            {
                _logger.Error("Unable to save matching Team Channel {file}", tabItem.Id);
                var itemResult = ItemExporterBase.GetItemResultExport(_configuration, tabItem.Id, _userConfiguration.ImportName, MessageType.Information);
                itemResult.Details = $"Exported Teams and Channels tab {tab.DisplayName} for user {_userExportName}\n\n{500}";
                itemResult.Save(true);
                _userStatistics.OtherExportFailure++;
            }
        }

        return tabItem;
    }
}
