namespace ObbeNo.DataAccess.Models;

/// <summary>
/// One connection pair of a project, with both connections' summaries.
/// </summary>
public class ProjectConnectionPairEntry
{
    public ConnectionSummaryEntry? SourceConnection { get; set; }

    public ConnectionSummaryEntry? DestinationConnection { get; set; }
}
