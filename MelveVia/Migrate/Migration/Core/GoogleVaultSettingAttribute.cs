namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Configuration marker of the settings that are saved in the Google Vault section.
/// </summary>
public class GoogleVaultSettingAttribute : ConfigurationAttribute
{
}
