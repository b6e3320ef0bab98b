namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// Ok is 0, so an unset status reads as healthy.
    /// </summary>
    public enum SecondaryServiceStatus
    {
        Ok,
        Warn,
        Offline,
        VersionDoesNotMatch,

        // Values that callers name and that had no member of their own.
        SecondaryServiceStatusRestartInProgress = 4,

        // Other spellings that callers use for the values above.
        SecondaryServiceStatusOk = Ok,
        SecondaryServiceStatusConnectionLost = Offline,
        SecondaryServiceStatusUpdatesPending = VersionDoesNotMatch,
    }
}
