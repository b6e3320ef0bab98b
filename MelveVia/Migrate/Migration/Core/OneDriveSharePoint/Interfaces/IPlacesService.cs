/*
 * Declares one call that returns the Graph Room objects as a list.
 */
using System.Collections.Generic;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

public interface IPlacesService
{
    List<Room> GetRooms();
}
