namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Configuration marker of the settings that are saved in the Google Cloud Storage section.
/// </summary>
public class GoogleCloudStorageSettingsAttribute : ConfigurationAttribute
{
}
