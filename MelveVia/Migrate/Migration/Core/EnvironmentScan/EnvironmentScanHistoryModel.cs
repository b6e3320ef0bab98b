/*
 * Plain containers for scan history: a list of earlier scan entries, each with a name, a location
 * and a file date.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan;

public class EnvironmentScanHistoryItemModel
{
    public string Name { get; set; }
    public string Location { get; set; }
    public DateTime FileDate { get; set; }
}

public class EnvironmentScanHistoryModel
{
    /// <summary>
    /// This list is not initialized, so it is null until something assigns it.
    /// </summary>
    public List<EnvironmentScanHistoryItemModel> PreviousItems { get; set; }
}
