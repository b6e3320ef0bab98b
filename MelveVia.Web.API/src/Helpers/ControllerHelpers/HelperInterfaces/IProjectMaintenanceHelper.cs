/*
 * Maintenance clears for migration history, cached platform tokens and Google mappings, each
 * returning a string.
 */
using System;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IProjectMaintenanceHelper
    {
        string ClearMigrationHistory(Guid projectId);
        string ClearCacheGoogleTokens(Guid projectId);
        string ClearCacheOffice365Tokens(Guid projectId);
        string ClearCacheBoxTokens(Guid projectId);
        string ClearGoogleDriveMappings(Guid projectId);
        string ClearGoogleVaultMappings(Guid projectId);
        /// <summary>
        /// Dropbox tokens are cleared by integer connection id rather than by project Guid.
        /// </summary>
        string ClearCacheDropboxTokens(int connectionId);
    }
}
