namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// None is 0 and means no stop has occurred.
    /// </summary>
    public enum StopReason
    {
        None,
        UserStopMigration,
        ErrorCapLimitExceeded,
        ErrorRedisConnectionFailure,
        // The names the clients give the "no reason" default.
        Default = None,
        NotDefined = None,

        // Other spellings that callers use for the values above.
        VolumeLimit = ErrorCapLimitExceeded,
        Volume_Cap_Reached = ErrorCapLimitExceeded,
        // The desktop driver's Stop (asked for by a user or a schedule).
        Scheduled = UserStopMigration,

        // A desktop run stopped because its licence expired.
        License_Expired = 4,
    }
}
