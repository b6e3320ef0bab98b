/*
 * Holds three on/off feature switches bound from configuration; each is false unless set.
 */
namespace MelveVia.Migrate.Common.Configs
{
    public class FeatureSettings
    {
        public bool FeatureFailureItemsRetryEnabled { get; set; }

        public bool FeatureDummyPlatformEnabled { get; set; }

        public bool FeatureThrottlingNotificationsEnabled { get; set; }
    }
}
