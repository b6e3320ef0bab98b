namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A batch's name and owners: its project and the project's customer.
/// </summary>
public class ConfigShortInfoEntry
{
    public Guid ConfigurationId { get; set; }

    public string Name { get; set; }

    public Guid ProjectId { get; set; }

    public Guid CustomerId { get; set; }

    public bool IsProjectArchived { get; set; }

    public bool DomainScanEnvironment { get; set; }

    public int? SourceConnectionId { get; set; }
}
