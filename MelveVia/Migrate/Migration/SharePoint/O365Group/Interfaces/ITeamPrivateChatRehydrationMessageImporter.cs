using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;

public interface ITeamPrivateChatRehydrationMessageImporter
{
    /// <summary>
	/// Imports the provided batch of rehydration messages.
	/// </summary>
	/// <param name="exportedIds">The ids of the rehydration messages to import.</param>
	/// <param name="saveHistory">Indicates whether the save to destination history should be made.</param>
	void ImportRehydrationMessages(List<string> exportedIds, bool saveHistory = true);
}
