/*
 * Builds an import monitor through ImportMonitorFactory for each destination platform and checks
 * which monitor type comes back. It also checks that the monitor carries the user it was given,
 * and that an unsupported destination raises CoreImportException with the platform in its message.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Amazon;
using MelveVia.Migrate.Migration.Azure;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Google.CloudStorage;
using MelveVia.Migrate.Migration.MigrationWorker.Core;
using Xunit;

namespace MelveVia.Tests.Worker
{
    // The import monitor that the worker's exporters get for the batch's destination platform.
    public class ImportMonitorChoiceTests
    {
        private static IImportMonitor Monitor(MigrationPlatformImport destination)
        {
            // Only the destination varies. The source is fixed to the dummy platform, and the user
            // configuration is built over this same configuration.
            var configuration = new Configuration { MigrationPlatform = MigrationPlatformExport.DummyPlatform, MigrationPlatformImport = destination };
            var user = new UserConfiguration(configuration) { ExportName = "erin@example.com", ImportName = "erin@example.com" };
            // preventInitialisation is passed as true for every monitor built here.
            return new ImportMonitorFactory().GetImportMonitor(configuration, user, new UserStatistics(), preventInitialisation: true);
        }

        [Fact]
        public void Each_storage_destination_gets_its_monitor_and_others_are_refused()
        {
            Assert.IsType<AzureImportMonitor>(Monitor(MigrationPlatformImport.AzureStorage));
            Assert.IsType<AmazonImportMonitor>(Monitor(MigrationPlatformImport.AmazonStorage));
            Assert.IsType<GCSImportMonitor>(Monitor(MigrationPlatformImport.GoogleCloudStorage));
            Assert.IsType<MelveVia.Migrate.Migration.Google.GMailImportMonitor>(Monitor(MigrationPlatformImport.GoogleApps));
            Assert.Equal("erin@example.com", Monitor(MigrationPlatformImport.AzureStorage).User.ImportName);

            // Box is used as a destination with no monitor. The expected text ends with the enum
            // member's name, so renaming that member changes the message.
            var error = Assert.Throws<CoreImportException>(() => Monitor(MigrationPlatformImport.Box));
            Assert.Contains("This migration import source is not supported: " + MigrationPlatformImport.Box, error.Message);
        }
    }
}
