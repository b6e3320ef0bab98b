/*
 * Server license checks: look up the state by key, domain and export/import platforms, check a
 * configuration in a call that can throw, read license data by key, and report that a user's
 * migration is starting.
 */
using MelveVia.Migrate.Common;
using Microsoft.Extensions.Configuration;

namespace MelveVia.Migrate.Migration.Core.LicenseV2
{
    public interface IServerLicenseVerifier
    {
        LicenseState GetLicenseState(string key, string domain, MigrationPlatformExport exportPlatform, MigrationPlatformImport importPlatform);
        void CheckLicenseStateAndThrow(Configuration configuration, string key);
        DomainLicenseData GetLicenseData(string key);
        void UserMigrationStarting(Configuration configuration, string userId, string stableId, UserType exportType, UserType importType);
    }
}
