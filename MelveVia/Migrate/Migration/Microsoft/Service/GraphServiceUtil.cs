/*
 * Builds a fixed list of 39 query strings: three literal entries first, then one
 * MigrationGvwBatch_ name for each digit 0 to 9, then one for each lowercase letter a to z.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using System.Collections.Generic;
using System.Net.Http;

namespace MelveVia.Migrate.Migration.Microsoft.Service
{
    public class GraphServiceUtil
    {
        public const string REGEX_SMTP_PATTERN = "smtp:";

        /// <summary>
        /// FOR USER IDS ONLY
        /// Provides query strings starting with 0-9 and end with a-z
        /// </summary>
        /// <returns></returns>
        public static List<string> GetUserGroupQueryStrings()
        {
            List<string> queryList = new List<string>() { "user -id", "onPremisesExtensionAttributes", "proxyAddresses" };
            
            for(int i = 0; i < 10; i++)
            {
                queryList.Add($"MigrationGvwBatch_{i}");
            }
            // Codes 97 through 122 cast to char give the letters a to z, so the list ends with
            // MigrationGvwBatch_z.
            for (int i = 97; i < (97 + 26); i++)
            {
                queryList.Add($"MigrationGvwBatch_{(char)i}");
            }
            return queryList;
        }
    }
}
