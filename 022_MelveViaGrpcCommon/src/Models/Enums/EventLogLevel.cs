namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// Unknown is 0, so an unset value reads as Unknown.
    /// </summary>
    public enum EventLogLevel
    {
        Unknown,
        Info,
        Warning,
        Error,
        Fatal,
        Information = Info
    }
}
