/*
 * Builds one Configuration when constructed by loading the worker options' file at their log
 * level. It then optionally switches the migration type to failed-items-only, and hands that same
 * instance to every caller of GetConfiguration.
 */
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Core.ConfigProvider
{
    public class ConfigurationProvider : IConfigurationProvider
    {
        private readonly Configuration _Configuration;

        public ConfigurationProvider(WorkerOptions workerOptions)
        {
            _Configuration = new Configuration();

            if (MigrationModeResolver.IsMaasMigrationMode)
                _Configuration.Load(workerOptions.File, true, true, workerOptions.LogLevel);
            else
                _Configuration.Load(workerOptions.File, true, true, workerOptions.LogLevel);

            // Assigned after Load, so this override wins over whatever migration type the file
            // set.
            if (workerOptions.RetryFailedItems)
                _Configuration.MigrationType = MigrationType.RunFailedItemsOnly;

        }

        /// <summary>
        /// Returns the shared instance, so a change made by one caller is seen by every other
        /// caller.
        /// </summary>
        public Configuration GetConfiguration()
        {
            return _Configuration;
        }
    }
}
