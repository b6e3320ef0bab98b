using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// A user's profile as returned by the server. UserProfileProperties maps profile property
    /// names to their string values.
    /// </summary>
    public class PersonPropertiesCsom
    {
        /// <summary>
        /// Gets or sets the DisplayName value.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the AccountName value.
        /// </summary>
        public string AccountName { get; set; }

        /// <summary>
        /// Gets or sets the UserProfileProperties value.
        /// </summary>
        public IDictionary<string, string> UserProfileProperties { get; set; }

        /// <summary>
        /// Gets or sets the PersonalUrl value.
        /// </summary>
        public string PersonalUrl { get; set; }
    }
}
