namespace MelveVia.Migrate.Migration.MigrationProcess.MigrationResults
{
    /// <summary>
    /// Class GenerateResultsStatus
    /// </summary>
    public class GenerateResultsStatus
    {
        /// <summary>
        /// Gets or sets a value indicating whether [written CSV].
        /// </summary>
        /// <value><c>true</c> if [written CSV]; otherwise, <c>false</c>.</value>
        public bool WrittenCsv { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [had error].
        /// </summary>
        /// <value><c>true</c> if [had error]; otherwise, <c>false</c>.</value>
        public bool HadError { get; set; }
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage { get; set; }
    }
}
