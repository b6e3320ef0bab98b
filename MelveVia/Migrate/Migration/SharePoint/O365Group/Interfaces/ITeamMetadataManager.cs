/*
 * Manages team metadata held in lists found by title or id: set up a list by title, look up its
 * id, try to read existing entries, write entries with optional overwrite of existing items, map
 * raw list items to entries, and remove a list.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.SharePoint.O365Group.TeamsMetadata;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;

public interface ITeamMetadataManager
{
    string GetMetadataIdByListTitle(string listTitle);

    public void SetUpMetadata(string metadataListTitle);

    bool TryGetExistingMetadataItems(string metadataListTitle, out List<TeamMetadataEntry> items);

    public void UpdateMetadata(string metadataListId, List<TeamMetadataEntry> metadata, bool updateExistingItems = false);

    List<TeamMetadataEntry> GetMetadataItems(string metadataListId);

    List<TeamMetadataEntry> MapListItemsToMetadataEntries(List<CustomListItem> listItems);

    void RemoveList(string listId);
}
