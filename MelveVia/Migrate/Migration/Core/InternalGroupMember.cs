/*
 * Links a member id to a group id and name, with IsGroup marking a member that is itself a group.
 * Each instance receives a new GUID Id. Constructing the same group and member pair twice
 * therefore yields two separate records, so duplicates must be avoided by the caller.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalGroupMember : InternalBase
    {
        #region Private Variables
        private string groupId;
        private string groupName;
        private string memberId;
        private bool isGroup;
        #endregion

        #region Constructor
        public InternalGroupMember( Configuration configuration,
                                    string userId )
            : base( configuration, userId )
        {
            this.Id = Guid.NewGuid().ToString();
        }
        #endregion

        #region Public Properties
        public string GroupId
        {
            get { return ( groupId ); }
            set { groupId = value; }
        }

        /// <summary>
        /// Gets or sets the name of the group
        /// </summary>
        public string GroupName
        {
            get { return groupName; }
            set { groupName = value; }
        }

        public string MemberId
        {
            get { return memberId; }
            set { memberId = value; }
        }

        /// <summary>
        /// True when MemberId refers to a group rather than a single member, which allows nested
        /// groups.
        /// </summary>
        public bool IsGroup
        {
            get { return ( isGroup ); }
            set { isGroup = value; }
        }
        #endregion
    }
}
