/*
 * Exposes three read-only boolean switches, one per named feature, for callers to check.
 */
namespace MelveVia.Migrate.Common.Configs
{
    public interface IFeaturesConfiguration
    {
        bool FeatureFailureItemsRetryEnabled { get; }

        bool FeatureDummyPlatformEnabled { get; }

        bool FeatureThrottlingNotificationsEnabled { get; }
    }
}
