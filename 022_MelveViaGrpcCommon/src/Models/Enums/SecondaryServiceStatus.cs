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
        VersionDoesNotMatch
    }
}
