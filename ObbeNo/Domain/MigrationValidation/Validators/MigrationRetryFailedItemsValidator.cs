/*
 * Lets a restart of failed items through only when three things hold: the configuration exists,
 * the failed-item retry feature is on, and its source platform supports failed items. Every other
 * migration mode passes without a lookup.
 */
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.MigrationValidation.Interfaces;

namespace ObbeNo.Domain.MigrationValidation.Validators;

/// <summary>
/// Failed items are retried only with the feature on and from a source platform that records
/// failed items (ConfigurationIsInvalid otherwise).
/// </summary>
public class MigrationRetryFailedItemsValidator<TParameters>(
    IConfigurationProvider configurationProvider,
    IFeaturesConfiguration featuresConfiguration) : IMigrationRetryFailedItemsValidator<TParameters>
    where TParameters : MigrationValidationParameters
{
    public Task<MigrationValidationResult> Validate(TParameters parameters)
    {
        // Any mode other than RestartFailedItems succeeds at once, so the provider is consulted
        // only for retries.
        if (parameters.MigrationMode != MigrationMode.RestartFailedItems)
        {
            return Task.FromResult(MigrationValidationResult.Success);
        }

        var configuration = configurationProvider.GetConfiguration(parameters.ConfigurationId);
        // A missing configuration, a disabled feature and an unsupported platform all give the
        // same ConfigurationIsInvalid with no data attached.
        return Task.FromResult(configuration != null && featuresConfiguration.FeatureFailureItemsRetryEnabled
                                                     && PlatformHelper.IsFailedItemPlatformSupported(configuration.MigrationPlatform)
            ? MigrationValidationResult.Success
            : MigrationValidationResult.Failure(MigrationValidationErrorCode.ConfigurationIsInvalid));
    }
}
