/*
 * Holds a data container URI, a metadata container URI and the encryption key bytes that accompany
 * them, as one mutable record.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom
{
    public class ProvisionedMigrationContainersInfoCsom
    {
        #region properties
        public string DataContainerUri { get; set; }
        public byte[] EncryptionKey { get; set; }
        public string MetadataContainerUri { get; set; }
        #endregion
    }
}
