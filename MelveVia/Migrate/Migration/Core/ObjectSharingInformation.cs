using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Object sharing information about a Office 365 Outlook group, Onedrive or Teams object including the users it is shared with and any sharing links.
    /// </summary>
    public class ObjectSharingInformation
    {
         /// <summary>
         /// All fields keep their defaults until set: IsSharedWithGuest is false and the links and
         /// lists are null. Readers must null-check SharingLinks and SharedWithUsersCollection
         /// before iterating.
         /// </summary>
         private bool isSharedWithGuest;
        private string anonymousEditLink;
         private string anonymousViewLink;
        private List<SharingLinkInfo> sharingLinks;
         private List<ObjectSharingInformationUser> sharedWithUsersCollection;
        
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ObjectSharingInformation() { }

        /// <summary>
        /// True - Shared with a guest account. Used for Onedrive files.
        /// </summary>
        public bool IsSharedWithGuest
        {
            get => isSharedWithGuest;
            set => isSharedWithGuest = value;
        }

        /// <summary>
        /// Used for Onedrive files
        /// </summary>
        public string AnonymousEditLink
        {
            get => anonymousEditLink;
            set => anonymousEditLink = value;
        }

        /// <summary>
        /// Used for Onedrive files
        /// </summary>
        public string AnonymousViewLink
        {
            get => anonymousViewLink;
            set => anonymousViewLink = value;
        }

        /// <summary>
        /// Collection of <see cref="SharingLinkInfo"/> objects.
        /// </summary>
        public List<SharingLinkInfo> SharingLinks
        {
            get => sharingLinks;
            // The setter keeps the caller's list reference, so later changes to that list show
            // through this property.
            set => sharingLinks = value;
        }

        /// <summary>
        /// Collection of <see cref="ObjectSharingInformationUser"/> objects.
        /// </summary>
        public List<ObjectSharingInformationUser> SharedWithUsersCollection
        {
            get => sharedWithUsersCollection;
            set => sharedWithUsersCollection = value;
        }
    }
}
