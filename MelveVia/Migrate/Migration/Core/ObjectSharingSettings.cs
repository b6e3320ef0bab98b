using System.Collections.Generic;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Represents the object and link-level sharing and permissions. Can be used to retain applicable sharing permissions after the original files have been migrated from Onedrive or Teams.
    /// </summary>
    public class ObjectSharingSettings
    {
        /// <summary>
        /// Both members start null and are marked AllowNull, so an object with no sharing data is
        /// valid. Consumers must check each property before use.
        /// </summary>
        private ObjectSharingInformation objectSharingInformation;

        private List<AclItem> sharingLinkAcls;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ObjectSharingSettings() { }

        /// <summary>
        /// Contains object sharing information such as users the resource is shared with and any sharing links.
        /// </summary>
        [AllowNull(true)]
        public ObjectSharingInformation ObjectSharingInformation
        {
            get => objectSharingInformation;
            set => objectSharingInformation = value;
        }

        /// <summary>
        /// List of users and permissions unique to the sharing links for an object
        /// </summary>
        [AllowNull(true)]
        public List<AclItem> SharingLinkAcls
        {
            get => sharingLinkAcls;
            set => sharingLinkAcls = value;
        }  
    }
}
