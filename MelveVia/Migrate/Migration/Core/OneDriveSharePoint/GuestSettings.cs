using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// Team channel rights for guests. Null means not set.
    /// </summary>
    public class GuestSettings
    {
        /// <summary>
        /// Gets or sets the AllowCreateUpdateChannels value.
        /// </summary>
        public bool? AllowCreateUpdateChannels { get; set; }

        /// <summary>
        /// Gets or sets the AllowDeleteChannels value.
        /// </summary>
        public bool? AllowDeleteChannels { get; set; }
    }
}
