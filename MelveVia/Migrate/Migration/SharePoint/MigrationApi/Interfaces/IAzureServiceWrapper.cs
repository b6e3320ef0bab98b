namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    /// <summary>
    /// The storage account's clients: blobs, and queues for the hosted queue manager.
    /// </summary>
    public interface IAzureServiceWrapper
    {
        ICloudBlobClientWrapper CloudBlobClientWrapper { get; }
        ICloudQueueClientWrapper CloudQueueClientWrapper { get; }
    }
}
