using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// Containers made ready for a migration upload, with the key the uploaded content is encrypted
    /// with.
    /// </summary>
    public class ProvisionedMigrationContainersInfoCsom
    {
        /// <summary>
        /// Gets or sets the DataContainerUri value.
        /// </summary>
        public string DataContainerUri { get; set; }

        /// <summary>
        /// Gets or sets the EncryptionKey value.
        /// </summary>
        public byte[] EncryptionKey { get; set; }

        /// <summary>
        /// Gets or sets the MetadataContainerUri value.
        /// </summary>
        public string MetadataContainerUri { get; set; }
    }
}
