using System;
using MelveVia.Migrate.Migration.Azure;
using MelveVia.Migrate.Migration.Azure.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using Xunit;

namespace MelveVia.Tests.Storage
{
    // The storage import as the worker starts it: the import platform's monitor, whose PreProcess
    // opens the bucket and stores the user's record before any item. Past its first checks it
    // needs the cloud.
    public class StorageImportJobTests
    {
        [Fact]
        public void An_azure_storage_import_with_an_invalid_container_name_stops_before_it_connects()
        {
            var configuration = new Configuration(false)
            {
                MigrationPlatformImport = MigrationPlatformImport.AzureStorage,
                AzureStorageAccountNameImport = "account",
                AzureStorageContainerNameImport = "Not_A_Container",
            };

            var failure = Assert.Throws<AzureServiceException>(() => Start(new AzureImportMonitor(configuration), new UserConfiguration(configuration) { ImportName = "alice" }));

            Assert.Equal("Container name is not valid.", failure.Message);
        }

        // As the worker's ImportMonitorFactory starts a monitor: the user is set, then PreProcess.
        private static IImportMonitor Start(IImportMonitor monitor, UserConfiguration user)
        {
            monitor.User = user;
            monitor.PreProcess(null, true);
            return monitor;
        }
    }
}
