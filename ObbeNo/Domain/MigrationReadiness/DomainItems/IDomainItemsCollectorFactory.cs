using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.DomainItems;
using PlatformType = MelveVia.Migrate.Migration.Core.PlatformType;

namespace ObbeNo.Domain.MigrationReadiness.DomainItems;

/// <summary>
/// The collector of a batch's users and groups on its source or its destination platform.
/// </summary>
public interface IDomainItemsCollectorFactory
{
    /// <summary>
    /// Null for a platform that has no collector.
    /// </summary>
    IDomainItemsCollector? Create(Configuration configuration, PlatformType platformType, CancellationToken token);
}
