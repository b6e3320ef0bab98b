/*
 * Imports channel tabs given the ids of previously exported tabs.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;

public interface ITeamChannelTabImporter
{
	void ImportTeamChannelTabs(List<string> exportedChannelTabIds);
}
