/*
 * Looks up the batch's configuration and fails as invalid when there is none. It then refuses the
 * start only when co-existence applies to the batch, a co-existence record exists for its two
 * domains, and that record's status is in progress.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.CoExistence;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.MigrationValidation.Interfaces;

namespace ObbeNo.Domain.MigrationValidation.Validators;

/// <summary>
/// While co-existence is being set up between the batch's two domains, the destination is busy
/// (MigrationAlreadyRunningForDestinationEnvironment).
/// </summary>
public class MigrationCoExistenceValidator<TParameters>(
    IConfigurationProvider configurationProvider,
    IOfficeCoExistenceUtils officeCoExistenceUtils,
    IOfficeCoExistenceRepository officeCoExistenceRepository) : IMigrationCoExistenceValidator<TParameters>
    where TParameters : MigrationValidationParameters
{
    /// <summary>
    /// The work is synchronous, and its result is wrapped in a completed task.
    /// </summary>
    public Task<MigrationValidationResult> Validate(TParameters parameters)
    {
        var configuration = configurationProvider.GetConfiguration(parameters.ConfigurationId);
        if (configuration == null)
        {
            return Task.FromResult(MigrationValidationResult.Failure(MigrationValidationErrorCode.ConfigurationIsInvalid));
        }

        // The conditions short-circuit in order. The record's id is built from the export and
        // import domains, and a missing record lets the start go ahead.
        if (officeCoExistenceUtils.CoExistenceAvailable(configuration)
            && officeCoExistenceRepository.GetById(officeCoExistenceUtils.BuildCoExistenceId(configuration.ExportDomain, configuration.ImportDomain)) is { } state
            && officeCoExistenceUtils.IsCoExistenceInProgress(state.Status))
        {
            return Task.FromResult(MigrationValidationResult.Failure(MigrationValidationErrorCode.MigrationAlreadyRunningForDestinationEnvironment));
        }

        return Task.FromResult(MigrationValidationResult.Success);
    }
}
