/*
 * Produces copies of a migration Configuration for storage or as start data, with credentials and
 * user lists stripped, and blanks Google export service-account settings in place. The copies come
 * from a JSON round trip, so the caller's object is left untouched by the copy methods.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MelveVia.Migrate.Migration.Core.Models;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core
{
    public static class CoreConfigurationUtils
    {
        /// <summary>
        ///  Creates a deep copy of a configuration.
        /// </summary>
        /// <returns>The data as a <see cref="Configuration"/> object.</returns>
        public static Configuration CopyConfiguration(Configuration configuration)
        {
            // Only members that Json.NET serializes survive the round trip; anything it skips
            // takes its default in the copy.
            return JsonConvert.DeserializeObject<Configuration>(JsonConvert.SerializeObject(configuration));
        }

        public static Configuration CopyConfigurationForCloudStorage(Configuration configuration)
        {
            var confCopy = CopyConfiguration(configuration);
            confCopy.Sanitize = true;
            // Accessed without a null check, so UserConfigurations must be non-null here; every
            // user keeps its entry but with an empty password.
            confCopy.UserConfigurations.ForEach(c => c.Password = string.Empty);
            confCopy.NoneMigratingUserConfigurations?.Clear();
            return confCopy;
        }

        public static string CopyConfigurationForStartDataAsString(Configuration configuration)
        {
            var confCopy = CopyConfiguration(configuration);
            confCopy.Sanitize = true;
            // Both user lists are emptied, so the XML holds only general settings.
            confCopy.UserConfigurations?.Clear();
            confCopy.NoneMigratingUserConfigurations?.Clear();

            using (var stream = new MemoryStream())
            {
                confCopy.SaveXml(stream);
                // SaveXml leaves the position at the end of the stream; rewinding is needed or
                // ReadToEnd returns an empty string.
                stream.Seek(0, SeekOrigin.Begin);
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Changes the given configuration itself rather than a copy.
        /// </summary>
        public static void SanitizeGoogleExportServiceAccount(Configuration configuration)
        {
            configuration.ExportGoogleServiceAccountEmail = string.Empty;
            configuration.ExportGoogleCertificatePath = string.Empty;
        }
    }
}
