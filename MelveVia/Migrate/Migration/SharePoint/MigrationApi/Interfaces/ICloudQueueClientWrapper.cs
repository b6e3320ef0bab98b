/*
 * Returns queue wrappers by queue name from a queue service.
 */
namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface ICloudQueueClientWrapper
    {
        ICloudQueueWrapper GetQueueReference(string queueName);
    }
}
