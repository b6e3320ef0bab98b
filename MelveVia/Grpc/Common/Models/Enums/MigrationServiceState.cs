namespace MelveVia.Grpc.Common.Models.Enums;

/// <summary>
/// The short base type and values 1 to 7 match the Windows service states; Upgrade at 8 is an extra
/// value.
/// </summary>
public enum MigrationServiceState : short
{
    /// <devdoc>
    ///    <para>
    ///       The service is not running.
    ///    </para>
    /// </devdoc>
    Stopped = 1,

    /// <devdoc>
    ///    <para>
    ///       The service is starting.
    ///    </para>
    /// </devdoc>
    StartPending = 2,

    /// <devdoc>
    ///    <para>
    ///       The service is stopping.
    ///    </para>
    /// </devdoc>
    StopPending = 3,

    /// <devdoc>
    ///    <para>
    ///       The service is running.
    ///    </para>
    /// </devdoc>
    Running = 4,

    /// <devdoc>
    ///    <para>
    ///       The service continue is pending.
    ///    </para>
    /// </devdoc>
    ContinuePending = 5,

    /// <devdoc>
    ///    <para>
    ///       The service pause is pending.
    ///    </para>
    /// </devdoc>
    PausePending = 6,

    /// <devdoc>
    ///    <para>
    ///       The service is paused.
    ///    </para>
    /// </devdoc>
    Paused = 7,

    /// <devdoc>
    ///    <para>
    ///       The service is upgrading.
    ///    </para>
    /// </devdoc>
    Upgrade = 8,

    // Values that callers name and that had no member of their own.
    Offline = 9,

    // Other spellings that callers use for the values above.
    Upgrading = Upgrade,
}
