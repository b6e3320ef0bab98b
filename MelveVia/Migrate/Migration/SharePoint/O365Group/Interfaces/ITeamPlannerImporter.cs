using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;

public interface ITeamPlannerImporter
{
	/// <summary>
	/// Takes the plan ids produced by the export.
	/// </summary>
	void ImportTeamPlans(List<string> exportedTeamPlanIds);
}
