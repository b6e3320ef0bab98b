namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The part of a configuration that a <see cref="ConfigurationError" /> belongs to.
    /// </summary>
    public enum ConfigurationErrorSection
    {
        SourcePlatform,
        DestinationPlatform,
        GeneralSettings,
        Settings,
        SettingsMigrate,
        Migrate,
        WarningMessage
    }
}
