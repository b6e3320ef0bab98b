namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Configuration marker of the settings that are saved in the Google Takeout section.
/// </summary>
public class GoogleTakeoutSettingsAttribute : ConfigurationAttribute
{
}
