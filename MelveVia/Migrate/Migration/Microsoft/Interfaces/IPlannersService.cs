/*
 * Declares Planner plan, bucket and task operations on Graph models. Creates take just the object,
 * while every update also takes an id and an etag string, so callers first read the current item
 * to get its etag. Plan details and task details have get and update calls but no create.
 */
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

#nullable enable
public interface IPlannersService
{
    /// <summary>
    /// global:: is needed because, inside MelveVia.Migrate.Migration.Microsoft, a bare Microsoft
    /// would resolve to that namespace instead of the root one.
    /// </summary>
    global::Microsoft.Graph.Models.PlannerPlan CreateTeamPlan(global::Microsoft.Graph.Models.PlannerPlan plan);
    global::Microsoft.Graph.Models.PlannerPlan UpdateTeamPlan(string planId, global::Microsoft.Graph.Models.PlannerPlan plan, string etag);
    global::Microsoft.Graph.Models.PlannerPlanDetails UpdateTeamPlanDetails(string planId, global::Microsoft.Graph.Models.PlannerPlanDetails planDetails, string etag);

    global::Microsoft.Graph.Models.PlannerBucket CreateTeamPlanBucket(global::Microsoft.Graph.Models.PlannerBucket bucket);
    global::Microsoft.Graph.Models.PlannerBucket UpdateTeamPlanBucket(string bucketId, global::Microsoft.Graph.Models.PlannerBucket bucket, string etag);

    global::Microsoft.Graph.Models.PlannerTask CreateTeamPlanTask(global::Microsoft.Graph.Models.PlannerTask task);
    global::Microsoft.Graph.Models.PlannerTask UpdateTeamPlanTask(string taskId, global::Microsoft.Graph.Models.PlannerTask task, string etag);
    global::Microsoft.Graph.Models.PlannerTaskDetails UpdateTeamPlanTaskDetails(string taskId, global::Microsoft.Graph.Models.PlannerTaskDetails newDetails, string etag);

    List<global::Microsoft.Graph.Models.PlannerBucket> GetTeamPlanBuckets(string planId);
    global::Microsoft.Graph.Models.PlannerPlanDetails GetTeamPlanDetails(string planId);
    List<global::Microsoft.Graph.Models.PlannerTask> GetTeamPlanTasks(string planId);
    global::Microsoft.Graph.Models.PlannerTaskDetails GetTeamPlanTaskDetails(string taskId);
    global::Microsoft.Graph.Models.PlannerPlan GetTeamPlanById(string planId);
    global::Microsoft.Graph.Models.PlannerBucket GetTeamPlanBucketById(string bucketId);
    global::Microsoft.Graph.Models.PlannerTask GetTeamPlanTaskById(string taskId);
    /// <summary>
    /// Keyed by a task id, despite the bucket in its name.
    /// </summary>
    global::Microsoft.Graph.Models.PlannerBucketTaskBoardTaskFormat GetBucketTaskBoardFormat(string taskId);
}
