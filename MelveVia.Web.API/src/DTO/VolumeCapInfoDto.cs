/*
 * Carries a volume cap snapshot: cap and used sizes in bytes, a cap status, and flags.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Web.API.DTO;

public class VolumeCapInfoDto
{
    public bool IsCapped { get; set; }

    public long VolumeCapInBytes { get; set; }

    public long VolumeUsedInBytes { get; set; }

    public VolumeCapStatus VolumeCapStatus { get; set; }
    public bool IsTrial { get; set; }
}
