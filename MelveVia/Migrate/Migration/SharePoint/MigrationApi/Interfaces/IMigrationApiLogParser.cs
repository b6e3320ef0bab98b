using System.Collections.Generic;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    /// <summary>
    /// Parses the Log File returned byt the Migration API.
    /// </summary>
    public interface IMigrationApiLogParser
    {
        /// <summary>
        /// Parses the log files and returns a list of results.
        /// </summary>
        List<MigrationApiLogParserResult> GetLogFileItems(string filePath, bool isFolder);

        /// <summary>
        /// Clears the results and changes
        /// </summary>
        void Clear();

        /// <summary>
        /// Clear the results but retain the changes
        /// </summary>
        List<MigrationApiLogParserResult> GetFinalResults();
    }
}
