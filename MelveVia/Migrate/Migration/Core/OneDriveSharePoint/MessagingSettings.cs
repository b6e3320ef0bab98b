using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// Team messaging permissions. Each nullable flag leaves null meaning not specified.
    /// </summary>
    public class MessagingSettings
    {
        /// <summary>
        /// Gets or sets the AllowUserEditMessages value.
        /// </summary>
        public bool? AllowUserEditMessages { get; set; }

        /// <summary>
        /// Gets or sets the AllowUserDeleteMessages value.
        /// </summary>
        public bool? AllowUserDeleteMessages { get; set; }

        /// <summary>
        /// Gets or sets the AllowOwnerDeleteMessages value.
        /// </summary>
        public bool? AllowOwnerDeleteMessages { get; set; }

        /// <summary>
        /// Gets or sets the AllowTeamMentions value.
        /// </summary>
        public bool? AllowTeamMentions { get; set; }

        /// <summary>
        /// Gets or sets the AllowChannelMentions value.
        /// </summary>
        public bool? AllowChannelMentions { get; set; }
    }
}
