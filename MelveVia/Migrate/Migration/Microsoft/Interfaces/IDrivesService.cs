/*
 * Drive item lookups, either by drive and item id or by one combined id string, plus Office file
 * enumeration.
 */
using System.Collections.Generic;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

public interface IDrivesService
{
    DriveItem GetFileInformation(string driveId, string id);

    DriveItem GetFileInformation(string driveIdItemId);

    IEnumerable<DriveItem> EnumerateOfficeFiles(string driveId);
}
