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

        // Other spellings that callers use for the values above.
        None = Unknown,
        Information = Info,
        Warn = Warning,
        Critical = Fatal,
    }
}
