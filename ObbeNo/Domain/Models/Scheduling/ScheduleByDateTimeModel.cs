using ObbeNo.Common.Models;

namespace ObbeNo.Domain.Models.Scheduling;

/// <summary>
/// A batch that starts at a time (UTC), once or repeatedly.
/// </summary>
public class ScheduleByDateTimeModel : ScheduleModelBase
{
    public DateTime ScheduleOn { get; set; }

    public ScheduleRepeatType RepeatType { get; set; }
}
