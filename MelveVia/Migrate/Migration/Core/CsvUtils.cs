/*
 * Loads a tab-separated list of users into UserConfiguration records with CsvHelper, after
 * checking that the header row names the two columns the rest of the code relies on. Public folder
 * names then have their leading slashes stripped.
 */
using MelveVia.Migrate.Common;
using CsvHelper.Configuration;
using CsvHelper;
using System.Globalization;
using System.IO;

namespace MelveVia.Migrate.Migration.Core
{
    public static class CsvUtils
    {
        public static List<UserConfiguration> ImportUsersFromFile(string location)
        {
            List<UserConfiguration> result;

            // Invariant culture makes parsing the same on every machine. Setting MissingFieldFound
            // to null lets rows with absent fields load instead of throwing, and ValidateHeaders
            // replaces CsvHelper's own header check.
            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = "\t",
                MissingFieldFound = null,
                HeaderValidated = null // suppress header validation errors
            };

            using (var reader = new CsvReader(new StreamReader(File.OpenRead(location)), config))
            {
                if (!reader.Read())
                {
                    // Empty file – ALLOW
                    return new List<UserConfiguration>();
                }

                // The first row read above becomes the header. A null header record is checked as
                // empty, so both required columns are reported missing.
                reader.ReadHeader();
                ValidateHeaders(reader.HeaderRecord ?? []);

                // ToList finishes the lazy enumeration while the reader is still open.
                result = reader.GetRecords<UserConfiguration>().ToList();
            }

            //Fixup for public folders
            foreach (var user in result)
            {
                if (user.ExportObjectType.Equals(UserType.PublicFolder) && user.ExportName.StartsWith("/"))
                {
                    // TrimStart removes every leading slash, so "//Shared/Team" becomes
                    // "Shared/Team".
                    user.ExportName = user.ExportName.TrimStart('/');
                }
            }

            return result;
        }

        private static void ValidateHeaders(string[] headers)
        {
            var required = new[] { "ExportName", "ExportObjectType" };

            // Matching is exact and case-sensitive; for example, headers ["ExportName"] give
            // "Missing required columns: ExportObjectType".
            var missing = required.Where(x => !headers.Contains(x)).ToList();

            if (missing.Count > 0)
            {
                throw new MelveVia.Migrate.Common.ConfigurationException(
                    $"Missing required columns: {string.Join(", ", missing)}");
            }
        }

    }
}
