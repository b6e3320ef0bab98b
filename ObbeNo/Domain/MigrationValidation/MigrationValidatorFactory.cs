using ObbeNo.Domain.MigrationValidation.Interfaces;

namespace ObbeNo.Domain.MigrationValidation;

/// <summary>
/// Runs rules in order and gives the first failure, or success when every rule passes.
/// </summary>
public class MigrationValidatorPipeline<TParameters>(params IMigrationValidator<TParameters>[] validators)
    : IMigrationStartValidator, IMigrationScheduleExtractValidator
    where TParameters : MigrationValidationParameters
{
    public async Task<MigrationValidationResult> Validate(TParameters parameters)
    {
        foreach (var validator in validators)
        {
            var result = await validator.Validate(parameters);
            if (!result.IsSuccess)
            {
                return result;
            }
        }

        return MigrationValidationResult.Success;
    }

    public Task<MigrationValidationResult> ValidateMigrationStart(MigrationValidationParameters parameters) => Validate((TParameters)parameters);

    public Task<MigrationValidationResult> ValidateMigrationScheduleExtract(ScheduleMigrationValidationParameters parameters) => Validate((TParameters)(MigrationValidationParameters)parameters);
}

/// <summary>
/// The checks before a migration starts: nothing else holds its connections or destination, it is
/// not waiting on a schedule, the licence and its volume cap allow it, its platforms take its items,
/// and a restart mode has what it restarts.
/// </summary>
public class MigrationValidatorFactory(
    IMigrationStateValidator<MigrationValidationParameters> stateValidator,
    IMigrationCoExistenceValidator<MigrationValidationParameters> coExistenceValidator,
    IMigrationSchedulingValidator<MigrationValidationParameters> schedulingValidator,
    IMigrationLicenceValidator<MigrationValidationParameters> licenceValidator,
    IMigrationVolumeCapValidator<MigrationValidationParameters> volumeCapValidator,
    IMigrationPlatformSettingsValidator<MigrationValidationParameters> platformSettingsValidator,
    IMigrationItemsValidator<MigrationValidationParameters> itemsValidator,
    IMigrationRetryFailedItemsValidator<MigrationValidationParameters> retryFailedItemsValidator) : IMigrationValidatorFactory<IMigrationStartValidator>
{
    public IMigrationStartValidator BuildValidator() => new MigrationValidatorPipeline<MigrationValidationParameters>(
        stateValidator, coExistenceValidator, schedulingValidator, licenceValidator, volumeCapValidator, platformSettingsValidator, itemsValidator, retryFailedItemsValidator);
}

/// <summary>
/// The checks of the schedule page's summary: the licence and the platforms' settings.
/// </summary>
public class ScheduleMigrationValidatorFactory(
    IMigrationLicenceValidator<ScheduleMigrationValidationParameters> licenceValidator,
    IMigrationPlatformSettingsValidator<ScheduleMigrationValidationParameters> platformSettingsValidator) : IMigrationValidatorFactory<IMigrationScheduleExtractValidator>
{
    public IMigrationScheduleExtractValidator BuildValidator() => new MigrationValidatorPipeline<ScheduleMigrationValidationParameters>(licenceValidator, platformSettingsValidator);
}
