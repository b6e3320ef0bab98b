using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.DataAccess.Models.MigrationReadiness;

/// <summary>
/// One test of a batch's readiness scan, in the group of its validator type.
/// </summary>
public class MigrationReadinessTestEntry
{
    public int Id { get; set; }

    public Guid ConfigurationId { get; set; }

    public int ValidatorType { get; set; }

    public string? Title { get; set; }

    public string? Message { get; set; }

    public TestStatus Status { get; set; }
}
