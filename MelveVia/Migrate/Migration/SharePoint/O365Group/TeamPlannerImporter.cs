/*
 * Imports exported Planner plans into a destination group, and on a later run updates what it
 * already created instead of creating it again. A metadata list on the group's SharePoint site
 * maps source plan, bucket, task and tab ids to destination ids. It is read once at the start of
 * ImportTeamPlans and looked up through GetTeamMetadataDestinationId, and only the new mappings
 * collected during the run are written back at the end. For each plan the order is plan, plan
 * details, buckets, then tasks, because buckets need the destination plan id and tasks need the
 * destination bucket ids. After that, a Planner tab is added to the channel named in the export.
 */
using Microsoft.Graph.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Report;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.O365Group.TeamsMetadata;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using GraphConfigurationResolver = global::MelveVia.Migrate.Migration.Microsoft.GraphConfigurationResolver;
using Channel = Microsoft.Graph.Models.Channel;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

public class TeamPlannerImporter : ITeamPlannerImporter
{
    private static readonly Logger logger = LogManager.GetLogger("Teams Teams Planner Importer");
    /// <summary>
    /// Title of the metadata list that holds the source-to-destination id map across runs.
    /// </summary>
    private const string PlannerMetadataListTitle = "MigrationPlannerMetadata";

    private readonly IGraphConfigurationResolver graphConfigurationResolver;
    private readonly IGraphService graphService;
    private readonly IUserStatistics userStatistics;
    private readonly ITeamPlanBuilder teamPlanBuilder;
    private readonly ITeamMetadataManager teamMetadataManager;
    private readonly string userName;
    private readonly string destinationGroupId;
    private string userSpOdUrl;

    /// <summary>
    /// Loaded from the list at the start of ImportTeamPlans. New mappings go to a separate list, so
    /// lookups during a run see only mappings from earlier runs.
    /// </summary>
    private List<TeamMetadataEntry> teamMetadataEntries = [];
    /// <summary>
    /// Tab mappings created during the run. UpdateTeamsTabInChannel adds to it, and its entries are
    /// merged into the new entries written at the end.
    /// </summary>
    private readonly List<TeamMetadataEntry> importedTaskBoards = [];

    /// <summary>
    /// After validating the inputs it resolves the destination group's SharePoint URL and binds the
    /// metadata manager to that site. A destinationGroupId that is not a GUID string makes the Guid
    /// constructor throw.
    /// </summary>
    public TeamPlannerImporter(
        Configuration configuration,
        IUserStatistics statistics,
        UserConfiguration userConfiguration,
        string destinationGroupId,
        IGraphService graphService,
        IOneDriveCsom oneDriveCsom)
    {
        ThrowIf.Argument.IsNull(configuration);
        ThrowIf.Argument.IsNull(statistics);
        ThrowIf.Argument.IsNull(userConfiguration);
        ThrowIf.Argument.IsEmpty(userConfiguration.ImportName);
        ThrowIf.Argument.IsEmpty(destinationGroupId);
        ThrowIf.Argument.IsNull(graphService);
        ThrowIf.Argument.IsNull(oneDriveCsom);

        // Configuration and Domain are later read from the destination side.
        graphConfigurationResolver = new GraphConfigurationResolver(configuration, Direction.destination);
        userStatistics = statistics;
        userName = userConfiguration.ImportName;
        this.destinationGroupId = destinationGroupId;
        teamPlanBuilder = new TeamPlanBuilder(configuration, userName);
        this.graphService = graphService;
        this.graphService.Users.InitialiseUsersCache(userName);
        Guid destinationGuid = new(destinationGroupId);
        string destinationUrl = this.graphService.Groups.GetO365GroupSharePointUrl(destinationGuid);
        teamMetadataManager = new TeamMetadataManager(this.graphService, oneDriveCsom, destinationUrl);
    }

    /// <summary>
    /// Takes the builder and metadata manager from the caller and makes no user cache or site URL
    /// calls.
    /// </summary>
    public TeamPlannerImporter(
        Configuration configuration,
        ITeamPlanBuilder teamPlanBuilder,
        IGraphService graphService,
        ITeamMetadataManager teamMetadataManager,
        IUserStatistics statistics,
        UserConfiguration userConfiguration,
        string destinationGroupId)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        graphConfigurationResolver = new GraphConfigurationResolver(configuration, Direction.destination);
        this.teamPlanBuilder = teamPlanBuilder ?? throw new ArgumentNullException(nameof(teamPlanBuilder));
        this.graphService = graphService ?? throw new ArgumentNullException(nameof(graphService));
        this.teamMetadataManager = teamMetadataManager ?? throw new ArgumentNullException(nameof(teamMetadataManager));
        userStatistics = statistics ?? throw new ArgumentNullException(nameof(statistics));
        userName = userConfiguration.ImportName ?? throw new ArgumentNullException(nameof(userConfiguration.ImportName));
        this.destinationGroupId = destinationGroupId ?? throw new ArgumentNullException(nameof(destinationGroupId));
    }

    /// <summary>
    /// Creates each exported plan with its buckets and tasks in the destination group, or updates
    /// what an earlier run created (found through the state list of the group site), and adds the
    /// plan's tab to the channel it was linked from.
    /// </summary>
    public void ImportTeamPlans(List<string> exportedTeamPlanIds)
    {
        // The list is set up before its id is looked up by the same title and its items are read.
        teamMetadataManager.SetUpMetadata(PlannerMetadataListTitle);
        string metadataListId = teamMetadataManager.GetMetadataIdByListTitle(PlannerMetadataListTitle);
        teamMetadataEntries = teamMetadataManager.GetMetadataItems(metadataListId);
        var newEntries = new List<TeamMetadataEntry>();
        Configuration configuration = graphConfigurationResolver.Configuration;
        // The user map is read once and reused for every task build and update.
        IDictionary<string, UserGroupDetailed> allUsers = graphService.Users.AllUsers;

        foreach (string planId in exportedTeamPlanIds)
        {
            var plan = new InternalTeamPlan(configuration, userName);
            // A plan record that fails to load is skipped before the try, so it counts as neither
            // a success nor a failure.
            if (!plan.Load(planId))
            {
                logger.Warn("Exported team plan {0} was not found", planId);
                continue;
            }

            try
            {
                // A mapping from an earlier run gives a destination id. If the lookup then gives
                // null, a new plan is created and mapped, but destPlanId stays non-empty, so the
                // update below also runs on the new plan.
                string destPlanId = GetTeamMetadataDestinationId(plan.Id, TeamMetadataItemType.Plan);
                PlannerPlan? destPlan = string.IsNullOrEmpty(destPlanId) ? null : graphService.Planners.GetTeamPlanById(destPlanId);
                if (destPlan == null)
                {
                    destPlan = graphService.Planners.CreateTeamPlan(teamPlanBuilder.BuildTeamPlanImport(plan, destinationGroupId));
                    newEntries.Add(new TeamMetadataEntry { TeamMetadataSourceId = plan.Id, TeamMetadataDestinationId = destPlan.Id, TeamMetadataItemType = TeamMetadataItemType.Plan });
                }

                destPlan.Details = graphService.Planners.GetTeamPlanDetails(destPlan.Id);
                // The destination plan is converted with no bucket or task ids, so it can be
                // compared with the source for the update and the details check.
                InternalTeamPlan destInternalPlan = teamPlanBuilder.BuildInternalTeamPlanExport(destPlan, null, null);
                // Only a plan that already had a mapping is updated, using the etag of the plan
                // just read.
                if (!string.IsNullOrEmpty(destPlanId))
                {
                    graphService.Planners.UpdateTeamPlan(destPlan.Id, teamPlanBuilder.BuildTeamPlanUpdate(plan, destInternalPlan), destPlan.GetEtag());
                }

                // Details are written only when they differ from the destination's current
                // details.
                UpdatePlanDetails(plan, destInternalPlan, destPlan.Id, destPlan.Details);

                // Source bucket id to destination bucket id for this plan, used to place each task
                // in its bucket.
                var destBucketIds = new Dictionary<string, string>();
                foreach (string bucketId in plan.BucketIds)
                {
                    var bucket = new InternalTeamPlanBucket(configuration, userName);
                    // A bucket whose record fails to load is skipped and gets no entry in
                    // destBucketIds.
                    if (!bucket.Load(bucketId))
                    {
                        continue;
                    }

                    string destBucketId = GetTeamMetadataDestinationId(bucket.Id, TeamMetadataItemType.Bucket);
                    PlannerBucket? destBucket = string.IsNullOrEmpty(destBucketId) ? null : graphService.Planners.GetTeamPlanBucketById(destBucketId);
                    if (destBucket == null)
                    {
                        destBucket = graphService.Planners.CreateTeamPlanBucket(teamPlanBuilder.BuildTeamBucketImport(bucket, destPlan.Id));
                        newEntries.Add(new TeamMetadataEntry { TeamMetadataSourceId = bucket.Id, TeamMetadataDestinationId = destBucket.Id, TeamMetadataItemType = TeamMetadataItemType.Bucket });
                    }
                    else
                    {
                        graphService.Planners.UpdateTeamPlanBucket(destBucket.Id,
                            teamPlanBuilder.BuildTeamBucketUpdate(bucket, teamPlanBuilder.BuildInternalTeamPlanBucketExport(destBucket)), destBucket.GetEtag());
                    }

                    destBucketIds[bucket.Id] = destBucket.Id;
                }

                foreach (string taskId in plan.TaskIds)
                {
                    var task = new InternalTeamPlanTask(configuration, userName);
                    if (!task.Load(taskId))
                    {
                        continue;
                    }

                    // A task with no bucket, or whose bucket was skipped, leaves taskBucketId
                    // null. The fallback to an empty string avoids passing a null key, which
                    // Dictionary lookups reject with an exception.
                    destBucketIds.TryGetValue(task.BucketId ?? string.Empty, out string? taskBucketId);
                    string destTaskId = GetTeamMetadataDestinationId(task.Id, TeamMetadataItemType.Task);
                    PlannerTask? destTask = string.IsNullOrEmpty(destTaskId) ? null : graphService.Planners.GetTeamPlanTaskById(destTaskId);
                    if (destTask == null)
                    {
                        destTask = graphService.Planners.CreateTeamPlanTask(teamPlanBuilder.BuildTeamTaskImport(task, destPlan.Id, taskBucketId, allUsers));
                        newEntries.Add(new TeamMetadataEntry { TeamMetadataSourceId = task.Id, TeamMetadataDestinationId = destTask.Id, TeamMetadataItemType = TeamMetadataItemType.Task });
                        // A new task's details are read right after creation to get their etag,
                        // then overwritten from the source task.
                        PlannerTaskDetails newDetails = graphService.Planners.GetTeamPlanTaskDetails(destTask.Id);
                        graphService.Planners.UpdateTeamPlanTaskDetails(destTask.Id, teamPlanBuilder.BuildTeamTaskDetailsImport(task, newDetails), newDetails.GetEtag());
                    }
                    else
                    {
                        // The existing task and its details are converted back to an internal task
                        // so the builder can compare it with the source; task and details are
                        // updated in two calls, each with its own etag.
                        destTask.Details = graphService.Planners.GetTeamPlanTaskDetails(destTask.Id);
                        InternalTeamPlanTask destInternalTask = teamPlanBuilder.BuildInternalTeamPlanTaskExport(destTask, allUsers);
                        graphService.Planners.UpdateTeamPlanTask(destTask.Id, teamPlanBuilder.BuildTeamTaskUpdate(task, destInternalTask, allUsers), destTask.GetEtag());
                        graphService.Planners.UpdateTeamPlanTaskDetails(destTask.Id,
                            teamPlanBuilder.BuildTeamTaskDetailsUpdate(task, destInternalTask, destTask.Details, allUsers), destTask.Details.GetEtag());
                    }
                }

                // Errors in tab creation are caught inside UpdateTeamsTabInChannel, so they do not
                // turn the plan into a failure.
                UpdateTeamsTabInChannel(plan.Id, destPlan, plan.ChannelName);
                userStatistics.OtherImportSuccess++;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error importing team plan {0}", plan.Title);
                // Bucket and task mappings already added to newEntries for this plan stay there
                // and are still written at the end.
                userStatistics.OtherImportFailure++;
            }
        }

        // All new plan, bucket, task and tab mappings are written in one call after every plan is
        // done, and nothing is written when there are none.
        newEntries.AddRange(importedTaskBoards);
        if (newEntries.Count > 0)
        {
            teamMetadataManager.UpdateMetadata(metadataListId, newEntries);
        }
    }

    /// <summary>
    /// tprule is the source plan and tpold the destination plan as read. The two Details objects
    /// are compared with Equals, and the update carries the etag of the details read from the
    /// destination.
    /// </summary>
    private void UpdatePlanDetails(
        InternalTeamPlan tprule, InternalTeamPlan tpold, string plnid, PlannerPlanDetails pldets)
    {
        if (!tprule.Details.Equals(tpold.Details))
        {
            PlannerPlanDetails teamPlanDetails = teamPlanBuilder.BuildTeamPlanDetailsImport(tprule.Details);
            graphService.Planners.UpdateTeamPlanDetails(plnid, teamPlanDetails, EtagHelper.GetEtag(pldets));
        }
    }

    /// <summary>
    /// key is the source plan id and value the channel name stored at export. It skips when the
    /// plan, the key or the channel name is missing, or when a tab mapping already exists for this
    /// source plan. Otherwise it finds the destination channel by name, adds a Planner tab built
    /// from the domain and the destination plan's id and title, and records the new tab id. All
    /// errors are logged, not thrown.
    /// </summary>
    private void UpdateTeamsTabInChannel(string key, PlannerPlan plan, string value)
    {
        try
        {
            if (plan == null)
            {
                logger.Warn("TeamsTabConfigurationStep: null plan for channel - {0} - {1}", value,
                    "configuration has been skipped");
                return;
            }

            if (string.IsNullOrEmpty(key))
            {
                logger.Warn("TeamsTabConfigurationStep: null plan key for channel - {0} - {1}", value,
                    "configuration has been skipped");
                return;
            }

            if (string.IsNullOrEmpty(value))
            {
                logger.Warn("TeamsTabConfigurationStep: null plan key for channel - {0} - {1}", value,
                    "processing has been skipped");
                return;
            }

            // A tab mapping from an earlier run is taken as proof that the tab exists; the channel
            // is not checked again.
            string taskBoardId = GetTeamMetadataDestinationId(key, TeamMetadataItemType.Tab);

            if (!string.IsNullOrEmpty(taskBoardId))
            {
                logger.Trace("TeamsTabConfigurationStep: task board exists - {0} - {1}", taskBoardId, key);
                return;
            }

            logger.Trace("TeamsTabConfigurationStep: adding channel - {0} - {1}", value);

            // The channel is matched by display name in the destination group, so a renamed or
            // missing channel gets no tab.
            Channel? destinationChannel = graphService.Teams.GetChannelByName(destinationGroupId, value);
            if (destinationChannel == null || string.IsNullOrEmpty(destinationChannel.Id))
            {
                logger.Warn("TeamsTabConfigurationStep: could not find destination channel - {0}", value);
                return;
            }

            TeamsTab teamsTab = teamPlanBuilder.BuildTeamPlanTabImport(
                graphConfigurationResolver.Domain, plan.Id, plan.Title);

            TeamsTab createdTab =
                graphService.Teams.AddTeamChannelTab(teamsTab, destinationGroupId, destinationChannel.Id);

            importedTaskBoards.Add(new TeamMetadataEntry
            {
                TeamMetadataSourceId = key,
                TeamMetadataDestinationId = createdTab.Id,
                TeamMetadataItemType = TeamMetadataItemType.Tab
            });
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Error processing tab configuration");
        }
    }

    /// <summary>
    /// Returns the destination id of the first entry with a matching type and source id, or an
    /// empty string when there is none; callers treat empty as "create". For example, with an entry
    /// (Task, "s1" → "d1"), asking for Task "s1" gives "d1" and asking for Bucket "s1" gives empty.
    /// </summary>
    private string GetTeamMetadataDestinationId(string key, TeamMetadataItemType teamMetadataItemType)
    {
        string destId = string.Empty;

        TeamMetadataEntry? existingEntry = teamMetadataEntries.FirstOrDefault(t =>
            t.TeamMetadataItemType == teamMetadataItemType && t.TeamMetadataSourceId == key);
        if (existingEntry != null)
        {
            destId = existingEntry.TeamMetadataDestinationId;
        }

        logger.Trace("destination id {0} key {1} type {2}", destId, key, teamMetadataItemType);

        return destId;
    }
}
