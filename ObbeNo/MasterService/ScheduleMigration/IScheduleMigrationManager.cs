using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.MasterService.ScheduleMigration;

/// <summary>
/// Starts the batches whose schedules the web API stores (MigrationSchedulings) when they fall
/// due: at a time, or when another batch completes or reaches a share of its items.
/// </summary>
public interface IScheduleMigrationManager : IDisposable
{
    /// <summary>
    /// Raised with the batch id when a schedule falls due; the primary starts the batch.
    /// </summary>
    event EventHandler<Guid> MigrationDue;

    /// <summary>
    /// Arms every stored schedule.
    /// </summary>
    void Initialize();

    /// <summary>
    /// Arms (again) the stored schedule of the batch.
    /// </summary>
    void Schedule(Guid configurationId);

    void Cancel(ScheduleType scheduleType, Guid configurationId);

    /// <summary>
    /// Starts the schedules that wait on this batch's run.
    /// </summary>
    void OnMigrationProgress(Guid configurationId, bool completed, int completedPercent);
}
