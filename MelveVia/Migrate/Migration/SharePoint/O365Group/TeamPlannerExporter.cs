/*
 * Exports every Planner plan of a group through the Graph service into saved internal records. For
 * each plan it reads the plan details, saves each bucket, then saves each task after attaching its
 * details and board format, and finally builds and saves the plan record from the bucket and task
 * ids it collected. Before the plan is saved it is linked to the channel whose Planner tab points
 * at it, found by scanning channels and their tabs. Each plan writes its own item result as
 * success or failure and bumps the matching statistics counter. A saved plan id goes to the import
 * monitor straight away, and the monitor's stored ids are processed once after all plans.
 */
using Microsoft.Graph.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Exceptions;
using MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Report;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.O365Group.TeamsMetadata;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

/// <summary>
/// Exporter for Microsoft Teams planner components
/// </summary>
public class TeamPlannerExporter : ITeamPlannerExporter
{
    private readonly Configuration configuration;
    private readonly IGraphService graphService;
    private readonly ITeamPlanBuilder teamPlanBuilder;
    private readonly UserConfiguration userConfiguration;
    private readonly IUserStatistics userStatistics;
    /// <summary>
    /// Copied from the statistics object at construction and used only in the success detail text.
    /// </summary>
    private readonly string userExportName;
    private readonly string userId;
    private readonly IImportMonitor importMonitor;
    private readonly Logger logger = LogManager.GetLogger("Teams Teams Planner Exporter");

    /// <summary>
    /// Creates its own plan builder and calls InitialiseUsersCache for userId before any export
    /// runs, after every argument has been null-checked.
    /// </summary>
    public TeamPlannerExporter(
        Configuration configuration,
        IImportMonitor importMonitor,
        IUserStatistics userStatistics,
        UserConfiguration userConfiguration,
        string userId,
        IGraphService graphService)
    {
        this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        this.importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
        this.userStatistics = userStatistics ?? throw new ArgumentNullException(nameof(userStatistics));
        this.userConfiguration = userConfiguration ?? throw new ArgumentNullException(nameof(userConfiguration));
        this.graphService = graphService ?? throw new ArgumentNullException(nameof(graphService));
        this.userId = userId ?? throw new ArgumentNullException(nameof(userId));
        this.graphService = graphService;
        this.graphService.Users.InitialiseUsersCache(this.userId);
        teamPlanBuilder = new TeamPlanBuilder(this.configuration, this.userId);
        userExportName = this.userStatistics.UserExportName;
    }

    /// <summary>
    /// Takes the plan builder from the caller and does not initialise the user cache, so the caller
    /// owns that set-up.
    /// </summary>
    public TeamPlannerExporter(
        Configuration configuration,
        IImportMonitor importMonitor,
        IGraphService graphService,
        ITeamPlanBuilder teamPlanBuilder,
        IUserStatistics userStatistics,
        UserConfiguration userConfiguration,
        string userId)
    {
        this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        this.importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
        this.graphService = graphService ?? throw new ArgumentNullException(nameof(graphService));
        this.teamPlanBuilder = teamPlanBuilder ?? throw new ArgumentNullException(nameof(teamPlanBuilder));
        this.userStatistics = userStatistics ?? throw new ArgumentNullException(nameof(userStatistics));
        this.userConfiguration = userConfiguration ?? throw new ArgumentNullException(nameof(userConfiguration));
        this.userId = userId ?? throw new ArgumentNullException(nameof(userId));
        userExportName = this.userStatistics.UserExportName;
    }

    /// <summary>
    /// Saves every plan of the group with its buckets and tasks, and hands each saved plan's id to
    /// the import monitor; a plan that fails is counted and reported, and the next one goes on.
    /// </summary>
    public void ExportTeamPlans(Guid groupId)
    {
        // The second argument is passed as null. Each plan is handled in its own try, so a failing
        // plan leaves the rest to run.
        foreach (PlannerPlan plan in graphService.Groups.GetTeamPlans(groupId.ToString(), null))
        {
            // The result record is created before the try so the catch can mark the same record as
            // failed; it starts with the Information type.
            var itemResult = ItemExporterBase.GetItemResultExport(configuration, plan.Id, userConfiguration.ImportName, MessageType.Information);
            try
            {
                // Details are attached to the plan object itself, which is later handed to the
                // builder together with the collected ids.
                plan.Details = graphService.Planners.GetTeamPlanDetails(plan.Id);
                // The bucket ids are collected in the order Graph returns them and passed to the
                // builder with the plan; the plan keeps only ids, not the buckets.
                var bucketIds = new List<string>();
                foreach (PlannerBucket bucket in graphService.Planners.GetTeamPlanBuckets(plan.Id))
                {
                    // Each bucket is saved as a separate record before the plan record exists.
                    teamPlanBuilder.BuildInternalTeamPlanBucketExport(bucket).Save(true);
                    bucketIds.Add(bucket.Id);
                }

                var taskIds = new List<string>();
                foreach (PlannerTask task in graphService.Planners.GetTeamPlanTasks(plan.Id))
                {
                    // Details and board format are attached to the task before building, since the
                    // builder receives only the task and the user map.
                    task.Details = graphService.Planners.GetTeamPlanTaskDetails(task.Id);
                    // A failure to read the board format is only logged as a warning, so the task
                    // is still saved without it.
                    UpdateTeamsPlanBucketDetail(task);
                    teamPlanBuilder.BuildInternalTeamPlanTaskExport(task, graphService.Users.AllUsers).Save(true);
                    taskIds.Add(task.Id);
                }

                InternalTeamPlan internalTeamPlan = teamPlanBuilder.BuildInternalTeamPlanExport(plan, bucketIds, taskIds);
                // Runs before Save so that ChannelName is stored with the plan; errors inside it
                // are logged, not thrown.
                UpdateChannelName(groupId, internalTeamPlan);
                // A false result from Save is turned into an exception so the shared catch records
                // the plan as failed.
                if (!internalTeamPlan.Save(true))
                {
                    throw new InvalidOperationException($"Unable to save team plan {plan.Title}");
                }

                itemResult.Details = $"Exported Teams plan {plan.Title} for user {userExportName}\n\nMETADATA";
                itemResult.Save(true);
                userStatistics.OtherExportSuccess++;
                // Reached only when the plan was saved, so failed plans are never handed to the
                // monitor.
                importMonitor.CheckImport(internalTeamPlan.Id, 0, userStatistics, MessageType.TeamPlanner);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error exporting team plan {0}", plan.Id);
                itemResult.Code = ItemResult.RESULT_FAILURE;
                itemResult.Details = ex.Message;
                itemResult.Save(true);
                userStatistics.OtherExportFailure++;
            }
        }

        // Called once after the loop, even when the group has no plans.
        importMonitor.ProcessStoredIds(userStatistics, MessageType.TeamPlanner);
    }

    /// <summary>
    /// For each channel with a display name it lists the tabs, fetches full details of each Planner
    /// tab and tests them with IsTabChannelPlanner. The break leaves only the tab loop, so if a
    /// later channel also matches, its name replaces the earlier one. Any exception is logged and
    /// swallowed.
    /// </summary>
    private void UpdateChannelName(Guid groupId, InternalTeamPlan internalTeamPlan)
    {
        try
        {
            logger.Debug("[{0}] UpdateChannelName: TeamId={1} PlanId={2}", groupId, internalTeamPlan.Id);

            List<ChannelModel> channels = graphService.Teams.GetChannels(groupId);
            foreach (ChannelModel? channel in channels)
            {
                if (!string.IsNullOrEmpty(channel.DisplayName) && channel.DisplayName != null)
                {
                    List<TeamsTab> channelTabs = graphService.Teams.GetTeamChannelTabs(groupId, channel.Id);
                    foreach (TeamsTab? tab in channelTabs)
                    {
                        // Only tabs whose app id is the Planner tab id are fetched in full, and
                        // the fetched copy, not the listed tab, is tested for the plan id.
                        if (tab.TeamsApp != null && tab.TeamsApp.Id.Equals("com.microsoft.teamspace.tab.planner"))
                        {
                            TeamsTab? resTab = graphService.Teams.GetTeamTabDetails(groupId.ToString(), channel.Id, tab.Id);

                            if (IsTabChannelPlanner(resTab, internalTeamPlan.Id))
                            {
                                internalTeamPlan.ChannelName = channel.DisplayName;
                                break;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Error updating channel name");
        }

        // ChannelName is non-null whether a match was found, none was found or an error occurred;
        // the importer skips tab creation when it is empty.
        internalTeamPlan.ChannelName ??= string.Empty;
    }

    /// <summary>
    /// A tab belongs to the plan when its EntityId contains the plan id preceded by "?planId=".
    /// For example, plan "abc" matches an EntityId containing "?planId=abc". A
    /// null configuration or empty EntityId never matches.
    /// </summary>
    private bool IsTabChannelPlanner(TeamsTab tab, string plannerId)
    {
        if (tab.Configuration != null &&
            !string.IsNullOrEmpty(tab.Configuration.EntityId) &&
            tab.Configuration.EntityId.Contains($"?planId={plannerId}"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Update bucket details
    /// </summary>
    private void UpdateTeamsPlanBucketDetail(PlannerTask task)
    {
        // Stores the board format fetched by task id on the task; on any exception the property
        // keeps its previous value and the export goes on.
        try
        {
            task.BucketTaskBoardFormat = graphService.Planners.GetBucketTaskBoardFormat(task.Id);
        }
        catch (Exception ex)
        {
            logger.Warn(ex, "Exception getting task board format");
        }
    }
}
