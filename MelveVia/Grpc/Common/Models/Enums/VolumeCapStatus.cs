namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// Off is 0, so by default the cap is treated as disabled.
    /// </summary>
    public enum VolumeCapStatus
    {
        Off = 0,
        Ok = 1,
        NearLimit = 2,
        /// <summary>
        /// OverLimitAllowed sits between NearLimit and OverLimit, so the numbers follow severity.
        /// </summary>
        OverLimitAllowed = 3,
        OverLimit = 4,
        Error = 5,

        // Other spellings that callers use for the values above.
        Reached = OverLimit,
        
    }
}
