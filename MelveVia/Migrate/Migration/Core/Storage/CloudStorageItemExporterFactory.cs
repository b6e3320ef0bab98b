/*
 * Creates a new CloudStorageItemExporter on each call and passes the arguments through unchanged,
 * so argument checks happen in the exporter's constructor.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core.Storage;

public class CloudStorageItemExporterFactory : ICloudStorageItemExporterFactory
{

    public CloudStorageItemExporterFactory()
    {
    }

    public ICloudStorageItemExporter BuildCloudStorageItemExporter(Configuration? configuration,
        UserConfiguration? userConfiguration, IUserStatistics? userStatistics, string? id, MessageType messageType)
    {
        return new CloudStorageItemExporter(configuration, userConfiguration, userStatistics, id, messageType);
    }
}
