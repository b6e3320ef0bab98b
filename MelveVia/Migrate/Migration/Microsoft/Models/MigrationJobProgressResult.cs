/*
 * Carries collected log lines and a continuation token for a job's progress.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Microsoft.Models
{
    public class MigrationJobProgressResult
    {
        #region properties
        /// <summary>
        /// Starts as an empty list, so callers can append without a null check.
        /// </summary>
        public List<string> Logs { get; set; } = new List<string>();
        public string NextToken { get; set; }
        #endregion
    }
}
