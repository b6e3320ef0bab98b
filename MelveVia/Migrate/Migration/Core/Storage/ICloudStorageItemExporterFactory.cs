/*
 * Builds a cloud storage item exporter for one user, item id and message type.
 */
namespace MelveVia.Migrate.Migration.Core.Storage
{
    public interface ICloudStorageItemExporterFactory
    {
        ICloudStorageItemExporter BuildCloudStorageItemExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, string id, MessageType messageType);
    }
}
