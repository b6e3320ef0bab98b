namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A child batch, with its archive count and whether it has a schedule.
/// </summary>
public class ChildConfigurationEntry
{
    public Guid Id { get; set; }

    public Guid ParentId { get; set; }

    public int Archive { get; set; }

    public bool IsScheduled { get; set; }
}
