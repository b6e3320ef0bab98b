using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.MigrationValidation.Interfaces;

namespace ObbeNo.Domain.MigrationValidation.Validators;

/// <summary>
/// A batch that holds a schedule is started by the migration service when the schedule is due;
/// it is not started by hand until the schedule is cancelled (ConfigurationIsInvalid).
/// </summary>
public class MigrationSchedulingValidator<TParameters>(IMigrationSchedulingRepository migrationSchedulingRepository) : IMigrationSchedulingValidator<TParameters>
    where TParameters : MigrationValidationParameters
{
    public Task<MigrationValidationResult> Validate(TParameters parameters)
    {
        var schedule = migrationSchedulingRepository.Get(parameters.ConfigurationId);
        return Task.FromResult(schedule == null
            ? MigrationValidationResult.Success
            : MigrationValidationResult.Failure(MigrationValidationErrorCode.ConfigurationIsInvalid, new Dictionary<string, object> { ["ScheduleType"] = schedule.ScheduleType }));
    }
}
