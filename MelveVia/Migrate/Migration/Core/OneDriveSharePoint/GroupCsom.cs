using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// A group principal, identified by login name and numeric id.
    /// </summary>
    public class GroupCsom
    {
        /// <summary>
        /// Gets or sets the LoginName value.
        /// </summary>
        public string LoginName { get; set; }

        /// <summary>
        /// Gets or sets the Id value.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the PrincipalType value.
        /// </summary>
        public SharePointPrincipalType PrincipalType { get; set; }
    }
}
