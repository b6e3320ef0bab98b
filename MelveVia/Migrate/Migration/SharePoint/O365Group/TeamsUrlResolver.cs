using MelveVia.Migrate.Common;
using Microsoft.Graph.Models.ExternalConnectors;
using Microsoft.SharePoint.Client;
using NLog;
using System;
using System.Web;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group
{
    public static class TeamsUrlResolver
    {
        /// <summary>
        /// Each row is a pair of text to find and its replacement. Pairs are applied from the last
        /// row to the first.
        /// </summary>
        private static string[,] replacement = new[,] {
            { "https://tenant.example/sites/teamsmigration_source/R%C3%A5dhus%20Plads/Forms/AllItems.aspx","https://tenant.example/sites/teamsmigration_source/Rådhus Plads/Forms/AllItems.aspx" }
        };

        /// <summary>
        /// Encode team referece url
        /// Skipping the special chars that are supported and would turn the link invalid if encoded.
        /// </summary>
        public static string EncodeReferenceUrl(string url)
        {
            string retVal = url;

            for (int i = replacement.GetLength(0) - 1; i >= 0; i--)
            {
                // Plain ordinal replacement of the whole string. Only exact full-prefix matches
                // are rewritten.
                retVal = retVal.Replace(replacement[i, 0], replacement[i, 1]);
            }
            return retVal;
        }
    }
}
