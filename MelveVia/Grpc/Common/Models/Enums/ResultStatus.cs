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

    // Values that callers name and that had no member of their own.
    Aborted = 5,

    // Other spellings that callers use for the values above.
    Unknown = None,
    Ok = Success,
    Succeeded = Success,
    Passed = Success,
    Errors = Failed,
    UnhandledError = Failed,
    Warning = NonFatalErrors,
    SuccessWithWarnings = NonFatalErrors,
    SucceededWithErrors = NonFatalErrors,
    ProcessedWithIssues = NonFatalErrors,
    Terminate = Stopped,
}
