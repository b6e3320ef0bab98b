using System;
using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Source is 0, so HasFlag(Source) is always true; test for it by checking that the Destination
    /// bit is clear.
    /// </summary>
    [Flags]
    public enum PlatformConnectionType
    {
        [Description("Source")]
        Source = 0,
        [Description("Destination")]
        Destination = 1 << 0,
        [Description("Centralised Logging")]
        CentralisedLogging = 1 << 1,

        // Values that callers name and that had no member of their own.
        Exchange = 4,

        // Other spellings that callers use for the values above.
        Export = Source,
        Import = Destination,
    }
}
