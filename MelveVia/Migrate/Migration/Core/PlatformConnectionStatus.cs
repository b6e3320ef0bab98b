/*
 * Platform connection status with display text. NotRun is 0, and Success is shown as Connected.
 */
using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    public enum PlatformConnectionStatus
    {
        [Description("Not Run")]
        NotRun,
        [Description("Connected")]
        Success,
        [Description("Failed")]
        Failure,
        [Description("Warning")]
        Warning
    }
}
