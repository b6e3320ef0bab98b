namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Marks a mail item whose metadata is kept beside its content in cloud storage.
    /// </summary>
    public interface ICloudStorageMailMetadata
    {
    }
}
