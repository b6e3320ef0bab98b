/*
 * Builds a sync-state publisher from a metadata publisher and common attribute metadata, handing
 * it back as ISyncStatePublisher so callers never name the concrete SyncStatePublisher type.
 */
using MelveVia.Migrate.Migration.Core.Coop.Interfaces;
using MelveVia.Migrate.Migration.Core.MaaS;
using MelveVia.Migrate.Migration.Core.MaaS.Interfaces;
using MelveVia.Migrate.Migration.Core.MaaS.Models;

namespace MelveVia.Migrate.Migration.Core.Coop;

public static class DeltaSyncFactory
{
    public static ISyncStatePublisher CreateSyncStatePublisher(
        IMetadataPublisher metadataPublisher,
        CommonAttributesMetadata attributesMetadata)
    {
        return new SyncStatePublisher(metadataPublisher, attributesMetadata);
    }
}
