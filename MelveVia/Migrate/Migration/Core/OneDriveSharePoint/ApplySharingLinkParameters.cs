/*
 * Mutable bag of inputs for applying sharing links to one document. It carries the target site and
 * user, the REST client to send requests through, the document and its list and item GUIDs, the
 * ACL entries to apply, and a lookup of site users and groups to integers.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public class ApplySharingLinkParameters
    {
        private string m_siteUrl;
        private string m_userId;
        private IOneDriveRest m_request;
        /// <summary>
        /// Backing field for DocumentId, under a different name.
        /// </summary>
        private string m_internalId;
        private List<AclItem> m_acls;
        private Guid m_listId;
        private Guid m_listItemId;
        /// <summary>
        /// Created non-null with a case-insensitive invariant-culture comparer, so keys that differ
        /// only in case refer to the same entry. A dictionary assigned through the setter replaces
        /// this one along with its comparer.
        /// </summary>
        private Dictionary<string, int> m_siteUsersGroups = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

        public string SiteUrl
        {
            get => m_siteUrl;
            set => m_siteUrl = value;
        }

        public string UserId
        {
            get => m_userId;
            set => m_userId = value;
        }

        public IOneDriveRest Request
        {
            get => m_request;
            set => m_request = value;
        }

        public string DocumentId
        {
            get => m_internalId;
            set => m_internalId = value;
        }

        public List<AclItem> Acls
        {
            get => m_acls;
            set => m_acls = value;
        }

        public Guid ListId
        {
            get => m_listId;
            set => m_listId = value;
        }

        public Guid ListItemId
        {
            get => m_listItemId;
            set => m_listItemId = value;
        }

        public Dictionary<string, int> SiteUsersGroups
        {
            get => m_siteUsersGroups;
            set => m_siteUsersGroups = value;
        }
    }
}
