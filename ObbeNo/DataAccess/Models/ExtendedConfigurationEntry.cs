using ObbeNo.Common.Models;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A top-level batch of a project with its archive count, its schedule and its child batches.
/// </summary>
public class ExtendedConfigurationEntry
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public ConfigurationType ConfigurationType { get; set; }

    /// <summary>
    /// The number of archived runs of the batch.
    /// </summary>
    public int Archive { get; set; }

    public MigrationSchedulingEntry? ScheduleEntry { get; set; }

    /// <summary>
    /// The child batches; null when the batch has none.
    /// </summary>
    public List<ChildConfigurationEntry>? ChildConfigurations { get; set; }
}
