using System;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Process-wide settings of the engine.
    /// </summary>
    public static class CommonGlobals
    {
        /// <summary>
        /// The address of the licence tracker, from the MELVEVIA_LICENSE_TRACKER environment
        /// variable; null when it is not set, and then no licence can be read or consumed.
        /// </summary>
        public static string? LICENSE_TRACKER => Environment.GetEnvironmentVariable("MELVEVIA_LICENSE_TRACKER");
    }
}
