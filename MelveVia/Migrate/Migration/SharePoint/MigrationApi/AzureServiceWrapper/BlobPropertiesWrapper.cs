/*
 * Exposes only the content hash from an Azure blob's properties. The hash is read on each access
 * from the non-null properties object passed to the constructor.
 */
using Azure.Storage.Blobs.Models;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
    public class BlobPropertiesWrapper : Interfaces.IBlobProperties
    {
        private readonly BlobProperties _blobProperties;
        public BlobPropertiesWrapper(BlobProperties blobProperties)
        {
            ThrowIf.Argument.IsNull(blobProperties);
            _blobProperties = blobProperties;
        }

        public byte[] ContentHash
        {
            get
            {
                return _blobProperties.ContentHash;
            }
        }
    }
}
