using Azure.Storage.Blobs;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
    /// <summary>
    /// Holds one blob client wrapper built once from the service client, so every caller shares the
    /// same wrapper instance.
    /// </summary>
    public class AzureServiceWrapper : Interfaces.IAzureServiceWrapper
    {
        private readonly Interfaces.ICloudBlobClientWrapper _cloudBlobClientWrapper;

        public AzureServiceWrapper(BlobServiceClient cloudBlobClient)
        {
            ThrowIf.Argument.IsNull(cloudBlobClient);
            _cloudBlobClientWrapper = new CloudBlobClientWrapper(cloudBlobClient);
        }

        public Interfaces.ICloudBlobClientWrapper CloudBlobClientWrapper => _cloudBlobClientWrapper;
    }
}
