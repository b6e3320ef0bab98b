/*
 * Raises completion events: one per migrated item, carrying its imported id, message type and
 * source user type, and one per migration, with optional tracking data and a default publisher.
 */
using MelveVia.Migrate.Migration.Core.MaaS.Models;

namespace MelveVia.Migrate.Migration.Core.MaaS.Interfaces
{
    public interface IMigrationCompletedEventPublisher
    {
        void MigrationItemCompleted(Configuration configuration, string userId, object item, string importedId, MessageType messageType, UserType sourceUserType);

        void MigrationCompleted(string domain, IMigrationCompletedMetadata migrationMetadata,
            MigrationCompletedTrackingMetadata trackingData = null, string defaultPublisher = null);
    }
}
