using System;

namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// All is -1, which sets every bit, so it also matches flags added later.
    /// </summary>
    [Flags]
    public enum LogType
    {
        None, 
        UserTrace = 1,
        Service = 2,
        ServiceTrace = 4,
        All = -1,

        // Values that callers name and that had no member of their own.
        Marvin = 8,
        SendGrid = 16,

        // Other spellings that callers use for the values above.
        ApplicationLogs = Service,
        CurrentApplication = Service,
        ConfigurationLogs = UserTrace,
        ExportUserLogs = UserTrace,
    }
}
