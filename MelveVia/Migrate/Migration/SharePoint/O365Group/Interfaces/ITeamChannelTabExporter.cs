/*
 * Exports the channel tabs of one team, given its Guid.
 */
using System;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;

public interface ITeamChannelTabExporter
{
	void ExportTeamChannelTabs(Guid teamId);
}
