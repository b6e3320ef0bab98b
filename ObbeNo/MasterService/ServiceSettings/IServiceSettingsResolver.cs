using ObbeNo.Domain.Settings;

namespace ObbeNo.MasterService.ServiceSettings;

/// <summary>
/// The settings a service runs with: the stored ones, else the defaults.
/// </summary>
public interface IServiceSettingsResolver
{
    /// <summary>
    /// Stores the primary's defaults as its settings when none are stored yet.
    /// </summary>
    void CheckServiceSettings();

    PrimaryServiceSettings GetPrimaryServiceSettings();

    /// <summary>
    /// The machine's own settings, else the secondaries' defaults, else the primary's settings.
    /// </summary>
    SecondaryServiceSettings GetSecondaryServiceSettings(string machineName);
}
