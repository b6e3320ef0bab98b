namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A source and destination connection pair of a project. Either side is empty while the
/// project is incomplete.
/// </summary>
public class ProjectConnectionEntry
{
    public int Id { get; set; }

    public Guid ProjectId { get; set; }

    public int? SourceConnectionId { get; set; }

    public int? DestinationConnectionId { get; set; }

    public DateTime? CreatedOn { get; set; }

    public Guid CreatedBy { get; set; }
}
