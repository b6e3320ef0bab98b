using System;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    /// <summary>
    /// Bit flags, so one scan can flag both limits: 1|2 = 3.
    /// </summary>
    [Flags]
    public enum MigrationLimitType
    {
        None = 0,
        Office365OverLimit = 1 << 0,
        SharedDriveOverLimit = 1 << 1,

        // Other spellings that callers use for the values above.
        Corp = Office365OverLimit,
        Enterprise = SharedDriveOverLimit,
    }
}
