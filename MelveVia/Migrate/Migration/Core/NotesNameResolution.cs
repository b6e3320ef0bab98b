namespace MelveVia.Migrate.Migration.Core
{
    using System.ComponentModel;

    /// <summary>
    /// The NotesNameResolution enum.
    /// </summary>
    public enum NotesNameResolution
    {
        /// <summary>
        /// Defines the destination system.
        /// </summary>
        [Description("Destination System")]
        DestinationSystem,

        /// <summary>
        /// Defines the Notes internet address.
        /// </summary>
        [Description("Notes Internet Address")]
        InternetAddress,

        /// <summary>
        /// Defines the none.
        /// </summary>
        [Description("None")]
        None,

        // Other spellings that callers use for the values above.
        Ignore = None,
        Lookup = DestinationSystem,
    }
}
