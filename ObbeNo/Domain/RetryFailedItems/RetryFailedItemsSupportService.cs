using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Migration.Core;
using static ObbeNo.Domain.RetryFailedItems.RetryFailedItemsGuard;

namespace ObbeNo.Domain.RetryFailedItems;

public interface IRetryFailedItemsSupportService
{
    MigrationRetryDenialReason GetSupportDenialReason(Configuration? configuration);
}

/// <summary>
/// Retrying failed items is supported with the feature on and from a source platform that records
/// failed items (the rule of MigrationRetryFailedItemsValidator).
/// </summary>
public class RetryFailedItemsSupportService(IFeaturesConfiguration featuresConfiguration) : IRetryFailedItemsSupportService
{
    public MigrationRetryDenialReason GetSupportDenialReason(Configuration? configuration)
    {
        if (!featuresConfiguration.FeatureFailureItemsRetryEnabled)
        {
            return MigrationRetryDenialReason.FeatureDisabled;
        }

        return configuration != null && PlatformHelper.IsFailedItemPlatformSupported(configuration.MigrationPlatform)
            ? MigrationRetryDenialReason.None
            : MigrationRetryDenialReason.PlatformNotSupported;
    }
}
