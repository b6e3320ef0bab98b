namespace ObbeNo.Domain.Models.Scheduling;

/// <summary>
/// A batch that starts when the given share (1 to 99 percent) of another running batch's items
/// has finished.
/// </summary>
public class ScheduleByConfigurationCompletePercentModel : ScheduleByConfigurationCompleteModel
{
    public int Percent { get; set; }
}
