namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The ids of a request's resources besides its project and batch, as its parameters map them;
/// each is checked against its owner's customer.
/// </summary>
public class ResourceAccessIds
{
    public List<int> ConnectionIds { get; } = [];

    public List<int> ArchiveIds { get; } = [];

    public List<int> AuditIds { get; } = [];

    public List<string> UserIds { get; } = [];

    public List<Guid> CustomerIds { get; } = [];
}
