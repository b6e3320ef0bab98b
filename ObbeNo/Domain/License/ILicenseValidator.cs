using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.License;

/// <summary>
/// Checks that a licence covers a migration to a domain between two platforms.
/// </summary>
public interface ILicenseValidator
{
    LicenseValidationResult CheckLicense(string destinationDomain, MigrationPlatformExport? sourcePlatform, MigrationPlatformImport destinationPlatform, LicenseInfo? license);
}
