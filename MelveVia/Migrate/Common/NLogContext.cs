using System;
using NLog;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Tags log output with the current migration's context, using NLog scope properties and global
    /// diagnostics.
    /// </summary>
    public static class NLogContext
    {
        public const string USER_NAME_PARAMETER = "userName";
        public const string EXPORT_USER_NAME_PARAMETER = "exportUserName";
        public const string ITEM_ID_PARAMETER = "itemId";
        public const string CONFIGURATION_NAME_PARAMETER = "configurationName";
        public const string MIGRATION_START_TIME = "startTime";

        /// <summary>
        /// Sets the NLog <see cref="ScopeContext"/> for the current migration.
        /// </summary>
        /// <param name="customerId">The Customer ID.</param>
        /// <param name="applicationName">The application name. This is the internal application name (as stored in T_DOMAIN_MIGRATION).
        /// e.g. "MigrateAccountProfile"</param>
        /// <param name="configurationName">The configuration name. Can be null, in which case the application name will be used. This is the full name of the configuration
        /// used for the migration e.g. "GetMigrationMapping_MigrateAccountProfile_Username_MigrateAppDataToFiles_OneDrive_Academic_To_Google_Education_v5".
        /// Note that if supplied, this parameter can also be a nested context (delimited by '\'). In this case, the "current" <see cref="ScopeContext"/> will be the last
        /// element in the path i.e. MigrateAppDataToFiles_OneDrive_Academic_To_Google_Education_v5. Additional <see cref="ScopeContext"/> will be available for all of the parent
        /// components as well, following the NLog named nested <see cref="ScopeContext"/> convention e.g. MigrateAccountProfile and GetMigrationMapping_MigrateAccountProfile_Username.</param>.
        /// <param name="startTime">The start time for the migration. Can be null, in which case the current time will be used.</param>
        /// <param name="dateFormat">The date format used to record the start time, as a string.</param>
        public static void Set(Guid customerId, string applicationName, string? configurationName = null, DateTime? startTime = null, string? dateFormat = "", string? exportUserName = null)
        {
            // An empty Guid is logged as null instead of as all zeros.
            string? customerIdString = customerId != Guid.Empty ? customerId.ToString() : null;
            ScopeContext.PushProperty("customerId", customerIdString);
            ScopeContext.PushProperty("applicationName", applicationName);
            if (!string.IsNullOrEmpty(configurationName))
            {
                // The configuration name passes through the safe-file-name helper, which suggests
                // layouts may use it in log file paths.
                ScopeContext.PushProperty(CONFIGURATION_NAME_PARAMETER, SafeFileUtils.EnsureSafeFileName(configurationName));
            }
            else
            {
                ScopeContext.PushProperty(CONFIGURATION_NAME_PARAMETER, applicationName);
            }
            if (startTime != null)
            {
                // The default dateFormat of "" gives the standard general date and time format.
                ScopeContext.PushProperty(MIGRATION_START_TIME, startTime.Value.ToString(dateFormat));
            }
            else
            {
                ScopeContext.PushProperty(MIGRATION_START_TIME, DateTime.UtcNow.ToString(dateFormat));
            }
            if (!string.IsNullOrEmpty(exportUserName))
            {
                ScopeContext.PushProperty(EXPORT_USER_NAME_PARAMETER, SafeFileUtils.EnsureSafeFileName(exportUserName));
            }
        }

        /// <summary>
        /// Pushes nulls over the earlier values; the earlier scopes are never disposed.
        /// </summary>
        public static void Reset()
        {
            ScopeContext.PushProperty("customerId", null);
            ScopeContext.PushProperty("applicationName", null);
            ScopeContext.PushProperty(CONFIGURATION_NAME_PARAMETER, null);
            ScopeContext.PushProperty(MIGRATION_START_TIME, null);
            ScopeContext.PushProperty(EXPORT_USER_NAME_PARAMETER, null);
        }

        /// <summary>
        /// Adds domain context, this is separate as we we only discover domain whilst running migration.
        /// </summary>
        /// <param name="domain">Adds domain to the logging context.</param>
        public static void SetDomain(string? domain)
        {
            ScopeContext.PushProperty("domain", domain);
        }

        public static void ResetDomain()
        {
            ScopeContext.PushProperty("domain", null);
        }

        public static void SetUserNameGlobalContext(string? userName = null)
        {
            if (string.IsNullOrEmpty(userName))
            {
                // A null or empty user name is logged as "SYSTEM", so the later ?? never applies.
                userName = "SYSTEM";
            }
            GlobalDiagnosticsContext.Set(USER_NAME_PARAMETER, userName ?? "");
        }

        public static void SetExportUserNameGlobalContext(string exportUserName)
        {
            GlobalDiagnosticsContext.Set(EXPORT_USER_NAME_PARAMETER, exportUserName ?? "");
        }

        public static void SetConfigurationNameMappedDiagnosticsLogicalContext(string configurationName)
        {
            ScopeContext.PushProperty(CONFIGURATION_NAME_PARAMETER, SafeFileUtils.EnsureSafeFileName(configurationName));
        }

        public static void SetExportUserNameMappedDiagnosticsLogicalContext(string exportUserName)
        {
            ScopeContext.PushProperty(EXPORT_USER_NAME_PARAMETER, SafeFileUtils.EnsureSafeFileName(exportUserName));
        }

        /// <summary>
        /// Returns null both when the property is absent and when it is set to null.
        /// </summary>
        public static string? GetParameterValueFromDiagnosticsLogicalContect(string parameterName)
        {
            if (ScopeContext.TryGetProperty(parameterName, out var val) && val != null)
            {
                return val.ToString();
            }
            return null;
        }
    }
}
