/*
 * Only the RestartFailedUsers mode is checked. It reads the batch's failed-user count and refuses
 * the restart when the count exceeds the limit.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.MigrationValidation.Interfaces;

namespace ObbeNo.Domain.MigrationValidation.Validators;

/// <summary>
/// Restarting failed users is refused when more than <see cref="MaxFailedUsersToRestart"/> users
/// failed (TooManyFailedUsersToRestart, with "FailedUsersCount"): the whole batch is restarted
/// instead.
/// </summary>
public class MigrationItemsValidator<TParameters>(IStatisticMigrationRepository statisticMigrationRepository) : IMigrationItemsValidator<TParameters>
    where TParameters : MigrationValidationParameters
{
    public const int MaxFailedUsersToRestart = 500;

    public Task<MigrationValidationResult> Validate(TParameters parameters)
    {
        // Other modes pass without touching the repository.
        if (parameters.MigrationMode != MigrationMode.RestartFailedUsers)
        {
            return Task.FromResult(MigrationValidationResult.Success);
        }

        // The repository is queried with the configuration id as a string.
        var failedUsersCount = statisticMigrationRepository.GetFailedUsersCount(parameters.ConfigurationId.ToString());
        // The comparison is strict: 500 failed users pass, while 501 fail with FailedUsersCount
        // set to 501.
        return Task.FromResult(failedUsersCount > MaxFailedUsersToRestart
            ? MigrationValidationResult.Failure(MigrationValidationErrorCode.TooManyFailedUsersToRestart, new Dictionary<string, object> { ["FailedUsersCount"] = failedUsersCount })
            : MigrationValidationResult.Success);
    }
}
