/*
 * Every rule has the same single method, and each kind of check has its own marker interface. This
 * lets a factory ask for each rule by kind, even though all the rules share one signature.
 * TParameters is contravariant, so a rule written for MigrationValidationParameters can stand
 * where a rule for ScheduleMigrationValidationParameters is asked for. The two facade interfaces
 * give callers one method each, for a start and for the schedule summary.
 */
namespace ObbeNo.Domain.MigrationValidation.Interfaces;

/// <summary>
/// One rule of the validation pipeline, for the parameters of a start or of a schedule summary.
/// </summary>
public interface IMigrationValidator<in TParameters> where TParameters : MigrationValidationParameters
{
    /// <summary>
    /// A failed result carries its error code, plus any figures in Data.
    /// </summary>
    Task<MigrationValidationResult> Validate(TParameters parameters);
}

/// <summary>
/// These marker interfaces add no members; only their type tells them apart.
/// </summary>
public interface IMigrationLicenceValidator<in TParameters> : IMigrationValidator<TParameters> where TParameters : MigrationValidationParameters;

public interface IMigrationStateValidator<in TParameters> : IMigrationValidator<TParameters> where TParameters : MigrationValidationParameters;

public interface IMigrationSchedulingValidator<in TParameters> : IMigrationValidator<TParameters> where TParameters : MigrationValidationParameters;

public interface IMigrationVolumeCapValidator<in TParameters> : IMigrationValidator<TParameters> where TParameters : MigrationValidationParameters;

public interface IMigrationPlatformSettingsValidator<in TParameters> : IMigrationValidator<TParameters> where TParameters : MigrationValidationParameters;

public interface IMigrationItemsValidator<in TParameters> : IMigrationValidator<TParameters> where TParameters : MigrationValidationParameters;

public interface IMigrationCoExistenceValidator<in TParameters> : IMigrationValidator<TParameters> where TParameters : MigrationValidationParameters;

public interface IMigrationRetryFailedItemsValidator<in TParameters> : IMigrationValidator<TParameters> where TParameters : MigrationValidationParameters;

/// <summary>
/// Builds the pipeline of one use: <see cref="IMigrationStartValidator"/> or
/// <see cref="IMigrationScheduleExtractValidator"/>.
/// </summary>
public interface IMigrationValidatorFactory<out TValidator>
{
    /// <summary>
    /// Each call builds a new pipeline from the rules the factory was given.
    /// </summary>
    TValidator BuildValidator();
}

public interface IMigrationStartValidator
{
    Task<MigrationValidationResult> ValidateMigrationStart(MigrationValidationParameters parameters);
}

public interface IMigrationScheduleExtractValidator
{
    Task<MigrationValidationResult> ValidateMigrationScheduleExtract(ScheduleMigrationValidationParameters parameters);
}
