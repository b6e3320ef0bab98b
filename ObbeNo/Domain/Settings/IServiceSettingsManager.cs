namespace ObbeNo.Domain.Settings;

/// <summary>
/// Reads and writes the stored settings of the migration services. A getter returns null when
/// nothing is stored; the caller then falls back to the defaults.
/// </summary>
public interface IServiceSettingsManager
{
    ServiceSettings<PrimaryServiceSettings>? GetPrimarySettings();

    ServiceSettings<SecondaryServiceSettings>? GetSecondaryDefaultSettings();

    ServiceSettings<SecondaryServiceSettings>? GetSecondarySettings(string machineName);

    void InsertOrUpdatePrimarySettings(PrimaryServiceSettings settings);

    void InsertOrUpdateSecondaryDefaultSettings(SecondaryServiceSettings settings);

    void InsertOrUpdateSecondarySettings(string machineName, SecondaryServiceSettings settings);

    /// <summary>
    /// Drops every machine's own settings, so all secondaries use the defaults again.
    /// </summary>
    void ResetSecondaryIndividualSettings();
}
