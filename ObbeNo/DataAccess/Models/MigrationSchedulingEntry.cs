using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The schedule of a batch's next run. <see cref="Data"/> holds the schedule's model as JSON; its
/// shape depends on <see cref="ScheduleType"/>.
/// </summary>
public class MigrationSchedulingEntry
{
    public Guid ConfigurationId { get; set; }

    public ScheduleType ScheduleType { get; set; }

    public string? Data { get; set; }
}
