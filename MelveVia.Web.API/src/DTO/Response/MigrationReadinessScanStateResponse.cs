/*
 * Describes a migration readiness scan for one configuration and domain: when it last ran, its
 * status, its grouped test results and where results are kept.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Web.API.DTO.Response;

public class MigrationReadinessScanStateResponse
{
    public Guid ConfigurationId { get; set; }
    public string Domain { get; set; }
    public DateTime? LastRunDate { get; set; }
    /// <summary>
    /// Starts empty, so it serializes as an empty object rather than null when no tests are
    /// assigned.
    /// </summary>
    public Dictionary<string, List<DetailTestModel>> Tests { get; set; } = [];
    public bool HasResults { get; set; }
    public MigrationReadinessStatus Status { get; set; }
    public string ResultsPath { get; set; }
    public bool IsScanSupported { get; set; }
}
