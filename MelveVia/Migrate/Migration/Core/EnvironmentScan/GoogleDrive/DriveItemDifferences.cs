/*
 * Pairs a user id with maps of missing and extra differences; both maps stay null until assigned.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class DriveItemDifferences
    {
        public DriveItemDifferences()
        {
        }

        public string UserId { get; set; }
        public Dictionary<string, string> MissingDifferences { get; set; }
        public Dictionary<string, string> ExtraDifferences { get; set; }

    }
}
