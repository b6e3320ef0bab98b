/*
 * Declares create, get and update calls for Planner plans, buckets, tasks and their details
 * through the Graph model types. Create calls take only the new object; every update call takes
 * the id, the changed object and an etag string.
 */
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using System.Collections.Generic;

public interface IPlannersService
{
    PlannerPlan CreateTeamPlan(PlannerPlan plan);
    PlannerPlan UpdateTeamPlan(string planId, PlannerPlan plan, string etag);
    /// <summary>
    /// Details objects have update and get calls but no create call in this interface.
    /// </summary>
    PlannerPlanDetails UpdateTeamPlanDetails(string planId, PlannerPlanDetails planDetails, string etag);
    PlannerBucket CreateTeamPlanBucket(PlannerBucket bucket);
    PlannerBucket UpdateTeamPlanBucket(string bucketId, PlannerBucket bucket, string etag);
    PlannerTask CreateTeamPlanTask(PlannerTask task);
    PlannerTask UpdateTeamPlanTask(string taskId, PlannerTask task, string etag);
    PlannerTaskDetails UpdateTeamPlanTaskDetails(string taskId, PlannerTaskDetails newDetails, string etag);
    List<PlannerBucket> GetTeamPlanBuckets(string planId);
    PlannerPlanDetails GetTeamPlanDetails(string planId);
    List<PlannerTask> GetTeamPlanTasks(string planId);
    PlannerTaskDetails GetTeamPlanTaskDetails(string taskId);
    PlannerPlan GetTeamPlanById(string planId);
    PlannerBucket GetTeamPlanBucketById(string bucketId);
    PlannerTask GetTeamPlanTaskById(string taskId);
    /// <summary>
    /// Takes a taskId, and the task board format it returns is keyed by task.
    /// </summary>
    PlannerBucketTaskBoardTaskFormat GetBucketTaskBoardFormat(string taskId);
}
