/*
 * Lists every room in the tenant through Microsoft Graph and blocks until the whole collection has
 * been read. The first page comes from the Places room endpoint, and a Graph page iterator then
 * follows the remaining pages and collects each room.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Service;
using Microsoft.Graph;
using Microsoft.Graph.Models;

internal sealed class PlacesService(IGraphConfigurationResolver config, GraphService graphService) : GraphBaseService(config, graphService), IPlacesService
{
    public List<Room> GetRooms()
    {
        var rooms = new List<Room>();

        // This first synchronous call fetches only the first page and tags the retry handler with
        // the method name.
        var response = TaskHelper.ExecuteSyncTask(async () =>
        {
            var caller = await GraphService.Application.Places.GraphRoom.GetAsync(requestConfiguration =>
            {
                requestConfiguration.Options = [GraphService.RetryHandlerOption($"{nameof(GetRooms)}")];
            });

            return caller;
        });

        var pageIterator = PageIterator<Room, RoomCollectionResponse>.CreatePageIterator(GraphService.Application, response, (room) =>
        {
            rooms.Add(room);
            // Returning true tells the iterator to keep paging, so no room is skipped.
            return true;
        });

        // IterateAsync fills the rooms list through the callback above, so the list is complete
        // only after this call returns.
        TaskHelper.ExecuteSyncTask(async () =>
        {
            await pageIterator.IterateAsync();
        });

        return rooms;
    }
}
