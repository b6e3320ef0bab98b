using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// How an archived run ended: its process state, why it stopped, and its volume cap when one
/// applied.
/// </summary>
public class ArchiveSummaryData
{
    public MigrationProcessState State { get; set; }

    public StopReason StopReason { get; set; }

    public VolumeCapState? VolumeCap { get; set; }
}
