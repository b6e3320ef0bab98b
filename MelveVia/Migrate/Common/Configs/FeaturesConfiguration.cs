/*
 * Exposes three feature switches as read-only values, taken either from bound FeatureSettings
 * options or from explicit arguments.
 */
using Microsoft.Extensions.Options;

namespace MelveVia.Migrate.Common.Configs
{
    public class FeaturesConfiguration : IFeaturesConfiguration
    {
        private readonly bool _featureFailureItemsRetryEnabled;
        private readonly bool _featureDummyPlatformEnabled;
        private readonly bool _featureThrottlingNotificationsEnabled;

        public FeaturesConfiguration(IOptions<FeatureSettings> featureSettings)
        {            
            ThrowIf.Argument.IsNull(featureSettings, nameof(featureSettings));

            // The values are copied once, at construction, so later changes to the settings object
            // are not seen through this instance.
            _featureFailureItemsRetryEnabled = featureSettings.Value.FeatureFailureItemsRetryEnabled;
            _featureDummyPlatformEnabled = featureSettings.Value.FeatureDummyPlatformEnabled;
            _featureThrottlingNotificationsEnabled = featureSettings.Value.FeatureThrottlingNotificationsEnabled;
        }

        /// <summary>
        /// Builds the same read-only switches from plain bools, with no IOptions wrapper needed.
        /// </summary>
        public FeaturesConfiguration(
            bool featureFailureItemsRetryEnabled,
            bool featureDummyPlatformEnabled,
            bool featureThrottlingNotificationsEnabled)
        {
            _featureFailureItemsRetryEnabled = featureFailureItemsRetryEnabled;
            _featureDummyPlatformEnabled = featureDummyPlatformEnabled;
            _featureThrottlingNotificationsEnabled = featureThrottlingNotificationsEnabled;
        }

        /// <summary>
        /// Each switch is fixed for the instance's lifetime; there is no setter.
        /// </summary>
        public bool FeatureFailureItemsRetryEnabled => _featureFailureItemsRetryEnabled;

        public bool FeatureDummyPlatformEnabled => _featureDummyPlatformEnabled;

        public bool FeatureThrottlingNotificationsEnabled => _featureThrottlingNotificationsEnabled;
    }
}
