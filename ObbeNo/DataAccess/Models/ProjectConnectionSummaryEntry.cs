namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A project with its connection pairs, as the project list shows it.
/// </summary>
public class ProjectConnectionSummaryEntry
{
    public Guid ProjectId { get; set; }

    public string ProjectName { get; set; }

    public bool IsArchived { get; set; }

    public bool IncompleteConnections { get; set; }

    public List<ProjectConnectionPairEntry> Connections { get; set; } = new();
}
