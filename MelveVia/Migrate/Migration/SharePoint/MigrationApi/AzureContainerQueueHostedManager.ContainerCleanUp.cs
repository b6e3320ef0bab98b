/*
 * Deletes the -meta and -data containers for every name in ContainerNamesWithHashes. A delete that
 * throws is logged as a warning and skipped, so the remaining containers are still tried.
 */
using System;
using System.Linq;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    /// <summary>
    /// The clean-up half: removes the metadata and data containers this manager created.
    /// </summary>
    public partial class AzureContainerQueueHostedManager
    {
        private void DeleteMigrationContainers()
        {
            // ToList takes a snapshot of the names before any delete runs.
            foreach (var containerName in ContainerNamesWithHashes.ToList())
            {
                foreach (var name in new[] { $"{containerName}-meta", $"{containerName}-data" })
                {
                    try
                    {
                        _azureServiceWrapper.CloudBlobClientWrapper.GetContainerReference(name).DeleteIfExists();
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(ex, "Could not delete container {0}: {1}", name, ex.Message);
                    }
                }
            }
        }
    }
}
