using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// Team rights for ordinary members. Each flag is nullable, so an unset value differs from
    /// false.
    /// </summary>
    public class MemberSettings
    {
        /// <summary>
        /// Gets or sets the AllowCreateUpdateChannels value.
        /// </summary>
        public bool? AllowCreateUpdateChannels { get; set; }

        /// <summary>
        /// Gets or sets the AllowDeleteChannels value.
        /// </summary>
        public bool? AllowDeleteChannels { get; set; }

        /// <summary>
        /// Gets or sets the AllowAddRemoveApps value.
        /// </summary>
        public bool? AllowAddRemoveApps { get; set; }

        /// <summary>
        /// Gets or sets the AllowCreateUpdateRemoveTabs value.
        /// </summary>
        public bool? AllowCreateUpdateRemoveTabs { get; set; }

        /// <summary>
        /// Gets or sets the AllowCreateUpdateRemoveConnectors value.
        /// </summary>
        public bool? AllowCreateUpdateRemoveConnectors { get; set; }
    }
}
