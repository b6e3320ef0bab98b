/*
 * Builds a Drive search query that matches non-trashed Google Docs, Sheets and Slides files.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Google.Export
{
    public static class GoogleDriveLinksParserQuery
    {
        public static string Build(bool supportsTeamDrives)
        {
            List<string> mimeTypes = new List<string>
			{
				"application/vnd.google-apps.document",
				"application/vnd.google-apps.spreadsheet",
				"application/vnd.google-apps.presentation"
			};

            string query = "(" + string.Join(" or ", mimeTypes.ConvertAll(mimeType => "mimeType='" + mimeType + "'")) + ")";
            List<string> conditions = new List<string>
			{
				query,
				"trashed=false"
			};

            // Example: without team drive support the result is (mimeType='...document' or
            // mimeType='...spreadsheet' or mimeType='...presentation') and trashed=false and 'me'
            // in owners.
            if (!supportsTeamDrives)
            {
                conditions.Add("'me' in owners");
            }

            return string.Join(" and ", conditions);
        }
    }
}
