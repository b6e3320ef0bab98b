/*
 * Holds a team's finalized flag and email and converts them to and from JSON with Newtonsoft.Json.
 * Parse returns null for null or empty input and for text that fails to deserialize, and it logs
 * only the failure. ToString returns the JSON text, or an empty string if serialization fails.
 */
using MelveVia.Migrate.Common;
using NLog;
using Newtonsoft.Json;
using System;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.TeamsMetadata
{
    public class DirectMigrationTeamAdditionalData
    {
        private static readonly Logger _logger = LogManager.GetLogger(Globals.LOGGER_PREFIX + nameof(DirectMigrationTeamAdditionalData));

        private bool isFinalized;
        private string teamEmail;

        /// <summary>
        /// Indicats if team is finalized
        /// </summary>
        public bool IsFinalized
        {
            get { return isFinalized; }
            set { isFinalized = value; }
        }

        /// <summary>
        /// Email of the team
        /// </summary>
        public string TeamEmail
        {
            get { return teamEmail; }
            set { teamEmail = value; }
        }

        /// <summary>
        /// The public parameterless constructor gives JsonConvert in Parse a way to create the
        /// instance before it sets the properties.
        /// </summary>
        public DirectMigrationTeamAdditionalData()
        {
        }

        /// <summary>
        /// Parse json string into DirectMigrationTeamAdditionalData
        /// </summary>
        public static DirectMigrationTeamAdditionalData Parse(string str)
        {
            DirectMigrationTeamAdditionalData retVal = null;

            try
            {
                // Null or empty input skips deserialization, so retVal stays null and nothing is
                // logged.
                if (!string.IsNullOrEmpty(str))
                {
                    retVal = JsonConvert.DeserializeObject<DirectMigrationTeamAdditionalData>(str);
                } // End of if
            } // End of try
            catch (Exception e)
            {
                _logger.Error(e, "Failed to deserialize data", str);
            } // End of catch

            return retVal;
        }

        /// <summary>
        /// Convert DirectMigrationTeamAdditionalData to a formatted string
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            string retVal = string.Empty;

            try
            {
                // With default settings both public properties are written; for example, a new
                // instance gives {"IsFinalized":false,"TeamEmail":null}.
                retVal = JsonConvert.SerializeObject(this);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to serialize data");
            }

            return retVal;
        }
    }
}
