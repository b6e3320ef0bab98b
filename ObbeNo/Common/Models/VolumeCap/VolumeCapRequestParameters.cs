using MelveVia.Migrate.Migration.Core.LicenseV2;

namespace ObbeNo.Common.Models.VolumeCap;

/// <summary>
/// Whose volume cap the licence tracker is asked for: a licence key of a domain, for one kind of
/// licence.
/// </summary>
public record VolumeCapRequestParameters(string Domain, string LicenseKey, LicenseType LicenseType);
