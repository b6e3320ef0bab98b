using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The part of a platform connection that project lists show.
/// </summary>
public class ConnectionSummaryEntry
{
    public int Id { get; set; }

    public string? Domain { get; set; }

    public string Name { get; set; }

    public int PlatformId { get; set; }

    public PlatformConnectionStatus TestStatus { get; set; }
}
