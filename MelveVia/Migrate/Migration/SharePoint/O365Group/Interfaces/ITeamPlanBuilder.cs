/*
 * Converts Planner objects between Graph models and internal records in both directions. Export
 * builders turn a PlannerPlan, PlannerBucket or PlannerTask into its internal form; import
 * builders create Graph objects placed under a destination group, plan or bucket id; update
 * builders take a source and destination internal record. Task builders also take a user
 * dictionary keyed by string.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;

public interface ITeamPlanBuilder
{
	/// <summary>
	/// Bucket and task ids are passed in separately rather than read from the PlannerPlan.
	/// </summary>
	InternalTeamPlan BuildInternalTeamPlanExport(PlannerPlan teamPlan, List<string> bucketIds, List<string> taskIds);
	
	PlannerPlan BuildTeamPlanImport(InternalTeamPlan internalTeamPlan, string destinationGroupId);

	PlannerPlan BuildTeamPlanUpdate(InternalTeamPlan sourceTeamPlan, InternalTeamPlan destinationTeamPlan);
	
	InternalTeamPlanTask BuildInternalTeamPlanTaskExport(PlannerTask teamPlanTask, 
        IDictionary<string, UserGroupDetailed> allSourceUsers);
	
	PlannerTask BuildTeamTaskImport(InternalTeamPlanTask internalTeamPlanTask, 
        string destinationPlanId, string destinationBucketId, IDictionary<string, UserGroupDetailed> allDestinationUsers);
	
	/// <summary>
	/// Receives the existing details object alongside the internal task it is built from.
	/// </summary>
	PlannerTaskDetails BuildTeamTaskDetailsImport(InternalTeamPlanTask internalTeamPlanTask,
        PlannerTaskDetails oldDetails);
	
	InternalTeamPlanBucket BuildInternalTeamPlanBucketExport(PlannerBucket teamPlanBucket);

	PlannerBucket BuildTeamBucketImport(InternalTeamPlanBucket internalTeamPlanBucket, string destinationPlanId);

	PlannerBucket BuildTeamBucketUpdate(InternalTeamPlanBucket sourceBucket, InternalTeamPlanBucket destinationBucket);
	
	PlannerTask BuildTeamTaskUpdate(InternalTeamPlanTask sourceTask, 
        InternalTeamPlanTask destinationTask, IDictionary<string,UserGroupDetailed> allUsers);

	/// <summary>
	/// Unlike the other update builders, this one also takes the destination's current
	/// PlannerTaskDetails.
	/// </summary>
	PlannerTaskDetails BuildTeamTaskDetailsUpdate(InternalTeamPlanTask sourceTask, 
        InternalTeamPlanTask destinationTask, PlannerTaskDetails destinationTaskDetails, IDictionary<string, UserGroupDetailed> allUsers);

	/// <summary>
	/// Builds a TeamsTab for a plan from the tenant name, plan id and display name alone.
	/// </summary>
	TeamsTab BuildTeamPlanTabImport(string tenantName, string planId, string displayName);

	/// <summary>
	/// Compares a source and a destination assignment list and returns the result as a bool.
	/// </summary>
	bool CompareAssignments(List<TeamPlanAssignment> srcAssignments, List<TeamPlanAssignment> destAssignments);

	PlannerPlanDetails BuildTeamPlanDetailsImport(PlanDetails plannerPlanDetails);
}
