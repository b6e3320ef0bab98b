/*
 * Records two per-user flags, enabled and allowed to share externally. The main constructor keys
 * the base record by the domain joined with GetString(155) and uses the user's email as Id. Users
 * of one domain therefore share a base key and are told apart by Id. Save always calls the base
 * overload with true.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalDriveUserStatus : InternalBase
    {
        #region Private Variables
        private bool isEnabled;
        private bool isAllowedToShareExternally;
        #endregion

        #region Constructor
        public InternalDriveUserStatus()
            : base()
        {
        }

        /// <summary>
        /// The domain string is concatenated with GetString(155) to form the base key, and
        /// userEmail becomes the Id, so each email gives one record within that domain's key.
        /// </summary>
        public InternalDriveUserStatus( Configuration configuration, string domain, string userEmail )
            : base( configuration, string.Concat( domain, GccLocalization.GetString( 155 ) ) )
        {
            this.Id = userEmail;
        }
        #endregion

        #region Public Properties
        public bool IsEnabled
        {
            get { return (isEnabled);  }
            set { isEnabled = value;  }
        }

        public bool IsAllowedToShareExternally
        {
            get { return ( isAllowedToShareExternally ); }
            set { isAllowedToShareExternally = value; }
        }
        #endregion

        #region Public Methods
        public override bool Save()
        {
            return ( base.Save( true ) );
        }
        #endregion
    }
}
