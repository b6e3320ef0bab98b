namespace ObbeNo.Domain.Models.Scheduling;

/// <summary>
/// A batch that starts when another batch's run has completed.
/// </summary>
public class ScheduleByConfigurationCompleteModel : ScheduleModelBase
{
    public Guid CompletedConfigurationId { get; set; }
}
