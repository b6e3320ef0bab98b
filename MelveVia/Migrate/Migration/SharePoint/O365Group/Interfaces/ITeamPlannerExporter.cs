using System;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;

public interface ITeamPlannerExporter
{
	/// <summary>
	/// Exports every plan that belongs to the group.
	/// </summary>
	void ExportTeamPlans(Guid groupId);
}
