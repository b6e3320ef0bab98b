/*
 * Chooses and prepares the import monitor for the configured import platform. GetImportMonitor
 * asks LocateImportMonitor for a monitor built from the configuration and throws
 * CoreImportException when none matches. It then binds the user to the monitor and, unless told
 * otherwise, runs its PreProcess step before returning it. Each call creates a new monitor, and
 * the factory holds no state between calls.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Amazon;
using MelveVia.Migrate.Migration.Azure;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.ExchangeWS;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.CloudStorage;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core
{
    public class ImportMonitorFactory : IImportMonitorFactory
    {
        public ImportMonitorFactory()
        {
        }

        /// <summary>
        /// When preventInitialisation is true, the caller gets a monitor with User set but
        /// PreProcess not called, so any setup that step performs is left to the caller.
        /// </summary>
        public IImportMonitor GetImportMonitor(Configuration configuration, UserConfiguration user, IUserStatistics statistics, bool preventInitialisation = false)
        {
            IImportMonitor importMonitor = this.LocateImportMonitor(configuration);

            if (importMonitor == null)
            {
                throw new CoreImportException($"This migration import source is not supported: {configuration.MigrationPlatformImport}");
            }

            importMonitor.User = user;

            if (!preventInitialisation)
            {
                // Public-folder and group-mailbox users pass false as PreProcess's second
                // argument; every other object type passes true.
                bool isFeedUser = user.ObjectType == UserType.Microsoft_PublicFolder || user.ObjectType == UserType.Google_GroupMailbox;
                importMonitor.PreProcess(statistics, !isFeedUser);
            }

            return importMonitor;
        }


        /// <summary>
        /// The checks run in order and the first match wins, so the Exchange WS and Google helper
        /// checks take priority over the three exact storage matches. Any other import platform
        /// leaves the result null, which GetImportMonitor turns into an exception.
        /// </summary>
        private IImportMonitor LocateImportMonitor(Configuration configuration)
        {
            IImportMonitor importMonitor = null;

            if (PlatformVersionHelper.IsExchangeWSImportPlatform(configuration.MigrationPlatformImport))
            {
                importMonitor = new ExchangeImportMonitor(configuration);
            }
            else if (PlatformVersionHelper.IsGoogleImportPlatform(configuration.MigrationPlatformImport))
            {
                importMonitor = new GMailImportMonitor(configuration);
            }
            else if (configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorageImport)
            {
                importMonitor = new GCSImportMonitor(configuration);
            }
            else if (configuration.MigrationPlatformImport == MigrationPlatformImport.AzureStorageImport)
            {
                importMonitor = new AzureImportMonitor(configuration);
            }
            else if (configuration.MigrationPlatformImport == MigrationPlatformImport.AmazonStorageImport)
            {
                importMonitor = new AmazonImportMonitor(configuration);
            }

            return importMonitor;
        }
    }
}
