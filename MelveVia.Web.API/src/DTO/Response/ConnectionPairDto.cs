namespace MelveVia.Web.API.DTO.Response;

/// <summary>
/// Used to return source and destination connection pair in one object
/// </summary>
public class ConnectionPairDto
{
    /// <summary>
    /// Both connections stay null until the caller assigns them.
    /// </summary>
    public ConnectionDto SourceConnection { get; set; } = default!;
    public ConnectionDto DestinationConnection { get; set; } = default!;
}
