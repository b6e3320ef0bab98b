/*
 * Runs its checks in a fixed order and returns the first that fails: no data, then a domain
 * mismatch (compared without regard to case), then no platform entry, then expiry, then user
 * count. Platforms are turned through PlatformDataConstants' maps into the strings that the
 * licence's entries hold.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.LicenseV2;

namespace ObbeNo.Domain.License;

/// <summary>
/// Checks a licence's data against a migration: the licence's domain must be the destination
/// domain, an unexpired entry must cover the platforms (the destination alone when no source is
/// given), and users must be left.
/// </summary>
public class LicenseValidator : ILicenseValidator
{
    public LicenseValidationResult CheckLicense(string destinationDomain, MigrationPlatformExport? sourcePlatform, MigrationPlatformImport destinationPlatform, LicenseInfo? license)
    {
        var data = license?.DomainLicense;
        if (data == null)
        {
            return Result(LicenseStatus.Undefined, "No license data");
        }

        if (!string.Equals(data.Domain, destinationDomain, StringComparison.OrdinalIgnoreCase))
        {
            return Result(LicenseStatus.WrongDomain, $"The license is for domain {data.Domain}, not {destinationDomain}");
        }

        PlatformDataConstants.ImportPlatformMap.TryGetValue(destinationPlatform, out var destination);
        string? source = null;
        // A null or UNKNOWN source leaves source null, so an entry for the destination matches
        // whatever its source.
        if (sourcePlatform is { } export && export != MigrationPlatformExport.UNKNOWN)
        {
            PlatformDataConstants.ExportPlatformMap.TryGetValue(export, out source);
        }

        var platforms = (data.Platforms ?? new List<PlatformData>())
            .Where(p => p.Destination == destination && (source == null || p.Source == source)).ToList();
        if (platforms.Count == 0)
        {
            return Result(LicenseStatus.Out, "The license does not cover these platforms");
        }

        // One unexpired matching entry is enough. Expiry ticks are read as UTC, and an expiry
        // equal to now counts as expired.
        if (platforms.All(p => new DateTime(p.ExpiryTicks, DateTimeKind.Utc) <= DateTime.UtcNow))
        {
            return Result(LicenseStatus.Out, "The license has expired");
        }

        // A MaxCount of zero or less means no user limit. With MaxCount 50 and UsedCount 50, the
        // licence is Out.
        if (data.MaxCount > 0 && data.UsedCount >= data.MaxCount)
        {
            return Result(LicenseStatus.Out, $"All {data.MaxCount} user licenses are used");
        }

        return Result(LicenseStatus.Valid, "License is valid");
    }

    private static LicenseValidationResult Result(LicenseStatus status, string message) => new() { Status = status, Message = message };
}
