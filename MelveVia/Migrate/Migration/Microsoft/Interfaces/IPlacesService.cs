/*
 * Declares a read that returns rooms as Graph Room objects.
 */
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;
#nullable enable
public interface IPlacesService
{
    List<Room> GetRooms();
}
