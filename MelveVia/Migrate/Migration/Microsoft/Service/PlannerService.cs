/*
 * Every public method checks its id or body with ThrowIf before any request, then runs one Graph
 * SDK call on the application client through TaskHelper.ExecuteSyncTask and returns what that call
 * gives back. Creates and reads attach one retry option labelled with the method's name through
 * Retry. All five updates go through Update, which adds the concurrency and response headers on
 * top of that option. The two collection reads hand their first page to ReadAll, which follows the
 * remaining pages.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;

namespace MelveVia.Migrate.Migration.Microsoft.Service;

/// <summary>
/// Planner plans, buckets and tasks of a team through the application client. Every update sends
/// the object's etag as If-Match and asks for the updated object back.
/// </summary>
internal sealed class PlannerService(IGraphConfigurationResolver config, GraphService graphService) : GraphBaseService(config, graphService), IPlannersService
{
    public PlannerPlan CreateTeamPlan(PlannerPlan plan)
    {
        // A null plan throws here, so no request is sent.
        ThrowIf.Argument.IsNull(plan, nameof(plan));
        // A create sends no If-Match or Prefer header, only the retry option.
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Plans.PostAsync(plan, c => c.Options = Retry(nameof(CreateTeamPlan))));
    }

    public PlannerPlan UpdateTeamPlan(string planId, PlannerPlan plan, string etag)
    {
        // Only the id is checked; the plan body and the etag are passed on exactly as given.
        ThrowIf.Argument.IsEmpty(planId, nameof(planId));
        // Update writes its headers and the retry options into the same request configuration c
        // that PatchAsync then sends.
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Plans[planId].PatchAsync(plan, c => Update(c.Headers, c, etag, nameof(UpdateTeamPlan))));
    }

    public PlannerPlanDetails UpdateTeamPlanDetails(string planId, PlannerPlanDetails planDetails, string etag)
    {
        ThrowIf.Argument.IsEmpty(planId, nameof(planId));
        // Plan details are their own resource with their own etag, so etag must come from a
        // details read such as GetTeamPlanDetails, not from the plan.
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Plans[planId].Details.PatchAsync(planDetails, c => Update(c.Headers, c, etag, nameof(UpdateTeamPlanDetails))));
    }

    public PlannerBucket CreateTeamPlanBucket(PlannerBucket bucket)
    {
        ThrowIf.Argument.IsNull(bucket, nameof(bucket));
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Buckets.PostAsync(bucket, c => c.Options = Retry(nameof(CreateTeamPlanBucket))));
    }

    public PlannerBucket UpdateTeamPlanBucket(string bucketId, PlannerBucket bucket, string etag)
    {
        ThrowIf.Argument.IsEmpty(bucketId, nameof(bucketId));
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Buckets[bucketId].PatchAsync(bucket, c => Update(c.Headers, c, etag, nameof(UpdateTeamPlanBucket))));
    }

    public PlannerTask CreateTeamPlanTask(PlannerTask task)
    {
        ThrowIf.Argument.IsNull(task, nameof(task));
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Tasks.PostAsync(task, c => c.Options = Retry(nameof(CreateTeamPlanTask))));
    }

    public PlannerTask UpdateTeamPlanTask(string taskId, PlannerTask task, string etag)
    {
        ThrowIf.Argument.IsEmpty(taskId, nameof(taskId));
        // A task PATCH carries the task's etag; its details are updated separately through
        // UpdateTeamPlanTaskDetails with the details' etag.
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Tasks[taskId].PatchAsync(task, c => Update(c.Headers, c, etag, nameof(UpdateTeamPlanTask))));
    }

    public PlannerTaskDetails UpdateTeamPlanTaskDetails(string taskId, PlannerTaskDetails newDetails, string etag)
    {
        ThrowIf.Argument.IsEmpty(taskId, nameof(taskId));
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Tasks[taskId].Details.PatchAsync(newDetails, c => Update(c.Headers, c, etag, nameof(UpdateTeamPlanTaskDetails))));
    }

    public List<PlannerBucket> GetTeamPlanBuckets(string planId)
    {
        ThrowIf.Argument.IsEmpty(planId, nameof(planId));
        // This returns only the first page; ReadAll requests any later pages.
        var response = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Plans[planId].Buckets.GetAsync(c => c.Options = Retry(nameof(GetTeamPlanBuckets))));
        // A null response gives an empty list rather than null.
        return ReadAll<PlannerBucket, PlannerBucketCollectionResponse>(response);
    }

    public PlannerPlanDetails GetTeamPlanDetails(string planId)
    {
        ThrowIf.Argument.IsEmpty(planId, nameof(planId));
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Plans[planId].Details.GetAsync(c => c.Options = Retry(nameof(GetTeamPlanDetails))));
    }

    public List<PlannerTask> GetTeamPlanTasks(string planId)
    {
        ThrowIf.Argument.IsEmpty(planId, nameof(planId));
        var response = TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Plans[planId].Tasks.GetAsync(c => c.Options = Retry(nameof(GetTeamPlanTasks))));
        return ReadAll<PlannerTask, PlannerTaskCollectionResponse>(response);
    }

    public PlannerTaskDetails GetTeamPlanTaskDetails(string taskId)
    {
        ThrowIf.Argument.IsEmpty(taskId, nameof(taskId));
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Tasks[taskId].Details.GetAsync(c => c.Options = Retry(nameof(GetTeamPlanTaskDetails))));
    }

    public PlannerPlan GetTeamPlanById(string planId)
    {
        ThrowIf.Argument.IsEmpty(planId, nameof(planId));
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Plans[planId].GetAsync(c => c.Options = Retry(nameof(GetTeamPlanById))));
    }

    public PlannerBucket GetTeamPlanBucketById(string bucketId)
    {
        ThrowIf.Argument.IsEmpty(bucketId, nameof(bucketId));
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Buckets[bucketId].GetAsync(c => c.Options = Retry(nameof(GetTeamPlanBucketById))));
    }

    public PlannerTask GetTeamPlanTaskById(string taskId)
    {
        ThrowIf.Argument.IsEmpty(taskId, nameof(taskId));
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Tasks[taskId].GetAsync(c => c.Options = Retry(nameof(GetTeamPlanTaskById))));
    }

    public PlannerBucketTaskBoardTaskFormat GetBucketTaskBoardFormat(string taskId)
    {
        ThrowIf.Argument.IsEmpty(taskId, nameof(taskId));
        // The board format is read by the task's id.
        return TaskHelper.ExecuteSyncTask(() => GraphService.Application.Planner.Tasks[taskId].BucketTaskBoardFormat.GetAsync(c => c.Options = Retry(nameof(GetBucketTaskBoardFormat))));
    }

    /// <summary>
    /// Each call builds a new list holding one retry option built from the context text.
    /// </summary>
    private List<IRequestOption> Retry(string context) => new List<IRequestOption> { GraphService.RetryHandlerOption(context) };

    private void Update<T>(RequestHeaders headers, RequestConfiguration<T> configuration, string etag, string context) where T : class, new()
    {
        // Planner rejects a PATCH whose If-Match does not match the object's current etag with
        // 412, so a stale etag makes the update fail instead of overwriting newer changes.
        headers.Add("If-Match", etag);
        // Without this header Graph answers a PATCH with 204 and no body, and the update methods
        // would have no object to return.
        headers.Add("Prefer", "return=representation");
        // This assignment replaces the request's option list with the retry option.
        configuration.Options = Retry(context);
    }

    private List<TItem> ReadAll<TItem, TResponse>(TResponse response) where TResponse : IParsable, IAdditionalDataHolder, new()
    {
        var items = new List<TItem>();
        // A null response means nothing to read, so the caller gets an empty list.
        if (response == null)
        {
            return items;
        }

        // The SDK's PageIterator passes each item of the first page to the callback, then follows
        // the next links page by page; returning true lets it continue.
        var iterator = PageIterator<TItem, TResponse>.CreatePageIterator(GraphService.Application, response, item =>
        {
            items.Add(item);
            return true;
        });
        // The iteration is awaited through TaskHelper.ExecuteSyncTask, so items is complete before
        // it is returned.
        TaskHelper.ExecuteSyncTask(() => iterator.IterateAsync());
        return items;
    }
}
