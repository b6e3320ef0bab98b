using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Contact group record; AddressBook and SystemGroup start out empty, and Name starts out null.
    /// </summary>
    public class InternalGroup : InternalBase
    {
        #region Private Variables
        private string name;
        private string addressBook = string.Empty;
        private string systemGroup = string.Empty;
        #endregion

        #region Constructor
        public InternalGroup( Configuration configuration,
                              string userId )
            : base( configuration, userId )
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Use to tell contact group where it can look for a list of contacts
        /// </summary>
        public string AddressBook
        {
            get { return ( addressBook ); }
            set { addressBook = value; }
        }

        /// <summary>
        /// The name of this group
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// This adds Gmail's built-in groups (i.e. "Friends, Family, Coworkers and Contacts")
        /// </summary>
        public string SystemGroup
        {
            get { return systemGroup; }
            set { systemGroup = value; }
        }
        #endregion
    }
}
