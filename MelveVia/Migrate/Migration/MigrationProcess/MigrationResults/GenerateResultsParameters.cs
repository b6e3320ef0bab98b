using System;

namespace MelveVia.Migrate.Migration.MigrationProcess.MigrationResults
{
    /// <summary>
    /// Class GenerateResultsParameters
    /// </summary>
    public class GenerateResultsParameters
    {
        /// <summary>
        /// Gets or sets the name of the directory.
        /// </summary>
        /// <value>The name of the directory.</value>
        public string DirectoryName { get; set; }
        /// <summary>
        /// Gets or sets the date time string.
        /// </summary>
        /// <value>The date time string.</value>
        public string DateTimeString { get; set; }
        /// <summary>
        /// Gets or sets the configuration location.
        /// </summary>
        /// <value>The configuration location.</value>
        public string ConfigurationLocation { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [generate CSV].
        /// </summary>
        /// <value><c>true</c> if [generate CSV]; otherwise, <c>false</c>.</value>
        public bool GenerateCsv { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [generate report].
        /// </summary>
        /// <value><c>true</c> if [generate report]; otherwise, <c>false</c>.</value>
        public bool GenerateReport { get; set; }
        /// <summary>
        /// Gets or sets the run time.
        /// </summary>
        /// <value>The run time.</value>
        public TimeSpan RunTime { get; set; }
        /// <summary>
        /// Gets or sets the average item import.
        /// </summary>
        /// <value>The average item import.</value>
        public string AverageItemImport { get; set; }
        /// <summary>
        /// Gets or sets the average item export.
        /// </summary>
        /// <value>The average item export.</value>
        public string AverageItemExport { get; set; }
    }
}
