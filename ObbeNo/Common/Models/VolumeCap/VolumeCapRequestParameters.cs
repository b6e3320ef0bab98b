using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.LicenseV2;

namespace ObbeNo.Common.Models.VolumeCap;

/// <summary>
/// Whose volume cap the licence tracker is asked for: a licence key of a domain, for one kind of
/// licence.
/// </summary>
public record VolumeCapRequestParameters(string Domain, string LicenseKey, LicenseType LicenseType)
{
    /// <summary>
    /// A migration run's parameters: its licence key, and the domain the licence server holds for
    /// that key (the destination domain when it holds none).
    /// </summary>
    public static VolumeCapRequestParameters BuildParameters(IServerLicenseVerifier licenseVerifier, Configuration configuration)
    {
        var domain = licenseVerifier.GetLicenseData(configuration.LicenseKey)?.Domain;
        return new VolumeCapRequestParameters(string.IsNullOrEmpty(domain) ? configuration.ImportDomain ?? string.Empty : domain,
            configuration.LicenseKey ?? string.Empty, LicenseType.Migrate);
    }
}
