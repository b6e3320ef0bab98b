using MelveVia.Grpc.Common.Models;

namespace ObbeNo.MasterService.ServiceSettings;

/// <summary>
/// The settings' defaults: the primary's from its own ServiceConfig, a secondary's as it reports
/// them in its heartbeats.
/// </summary>
public interface IServiceSettingsDefaultsCache
{
    PrimaryServiceSettingsDefaults GetPrimaryDefaults();

    /// <summary>
    /// Null until the secondary has reported its defaults.
    /// </summary>
    SecondaryServiceSettingsDefaults GetSecondaryDefaults(string secondaryId);

    void SetSecondaryDefaults(string secondaryId, SecondaryServiceSettingsDefaults defaults);
}
