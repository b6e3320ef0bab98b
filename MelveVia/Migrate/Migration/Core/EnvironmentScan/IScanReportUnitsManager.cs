/*
 * Saves scan units one at a time and writes a CSV report for the given users, using a CsvHelper
 * class map.
 */
using System.Collections.Generic;
using CsvHelper.Configuration;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    public interface IScanReportUnitsManager
    {
        void Save(BaseEnvironmentScanUnit unit);
        void CleanUp();
        bool GenerateReport(string fileName, ClassMap mapping, IEnumerable<string> userIds);
    }
}
