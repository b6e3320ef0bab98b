/*
 * Volume cap state for a license: status, cap flag, cap and document sizes as longs, used
 * percentage and license type.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    public class VolumeCapState
    {
        public VolumeCapStatus Status { get; set; }

        public bool Capped { get; set; }

        /// <summary>
        /// Computed only; true just for FlamingoTrial and StandardTrial, false for any other
        /// license type.
        /// </summary>
        public bool Trial => LicenseType == LicenseType.FlamingoTrial || LicenseType == LicenseType.StandardTrial;

        public long CapSize { get; set; }

        public long SizeDocuments { get; set; }

        public LicenseType LicenseType { get; set; }

        public float UsedPercentage { get; set; }
    }
}
