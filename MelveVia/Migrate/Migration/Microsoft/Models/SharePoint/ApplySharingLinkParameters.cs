/*
 * Collects the site, user, document, list and item identifiers, ACL entries and an IOneDriveRest
 * client into one mutable object, so they can be passed as a single argument.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;

namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint
{
    public class ApplySharingLinkParameters
    {
        #region properties
        public string SiteUrl { get; set; }
        public string UserId { get; set; }
        public IOneDriveRest Request { get; set; }
        public string DocumentId { get; set; }
        public List<AclItem> Acls { get; set; }
        public Guid ListId { get; set; }
        public Guid ListItemId { get; set; }
        /// <summary>
        /// Maps a principal name to an integer ID; keys match regardless of letter case under the
        /// invariant culture, so "USER" and "user" resolve to the same entry.
        /// </summary>
        public Dictionary<string, int> SiteUsersGroups { get; set; } =
            new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        #endregion
    }
}
