namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Configuration marker of the settings that are saved in the Google export section.
/// </summary>
public class GoogleExportSettingAttribute : ConfigurationAttribute
{
}
