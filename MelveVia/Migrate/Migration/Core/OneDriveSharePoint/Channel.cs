/*
 * Mutable model of a channel, with its OData type, id, display fields, email, web URL, membership
 * type, member list, creation time and a primary flag. Each property just reads or writes its
 * backing field, with no validation.
 */
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public class Channel
    {
        private string m_odataType;
        private string m_id;
        private string m_displayName;
        private string m_description;
        /// <summary>
        /// Nullable, so an unset value (null) stays distinct from an explicit false.
        /// </summary>
        private bool? m_isFavoriteByDefault;
        private string m_email;
        private string m_webUrl;
        /// <summary>
        /// Free-form string; no set of allowed values is enforced here.
        /// </summary>
        private string m_membershipType;
        /// <summary>
        /// Exposed as ChannelMembers. It starts null rather than empty, so callers must check it
        /// before adding members.
        /// </summary>
        private List<ChannelMember> m_members;
        /// <summary>
        /// Exposed as CreatedDateTime. Null means no creation time was set.
        /// </summary>
        private DateTimeOffset? m_createDateTime;
        /// <summary>
        /// Plain bool, so an unset value reads as false.
        /// </summary>
        private bool m_isPrimary;

        public string OdataType
        {
            get => m_odataType;
            set => m_odataType = value;
        }

        public string Id
        {
            get => m_id;
            set => m_id = value;
        }

        public string DisplayName
        {
            get => m_displayName;
            set => m_displayName = value;
        }

        public string Description
        {
            get => m_description;
            set => m_description = value;
        }

        public bool? IsFavoriteByDefault
        {
            get => m_isFavoriteByDefault;
            set => m_isFavoriteByDefault = value;
        }

        public string Email
        {
            get => m_email;
            set => m_email = value;
        }

        public string WebUrl
        {
            get => m_webUrl;
            set => m_webUrl = value;
        }

        public string MembershipType
        {
            get => m_membershipType;
            set => m_membershipType = value;
        }

        public List<ChannelMember> ChannelMembers
        {
            get => m_members;
            set => m_members = value;
        }

        public DateTimeOffset? CreatedDateTime
        {
            get => m_createDateTime;
            set => m_createDateTime = value;
        }

        public bool IsPrimary
        {
            get => m_isPrimary;
            set => m_isPrimary = value;
        }
    }
}
