using System.ComponentModel;

namespace MelveVia.Grpc.Common.Models.Enums;

public enum ResultStatus 
{
    /// <summary>
    /// NonFatalErrors shows as "Warning", so its Description differs from the member name.
    /// </summary>
    [Description("None")]
    None,
    [Description("Stopped")]
    Stopped,
    [Description("Success")]
    Success,
    [Description("Warning")]
    NonFatalErrors,
    [Description("Failed")]
    Failed,
    Unknown = None
}
