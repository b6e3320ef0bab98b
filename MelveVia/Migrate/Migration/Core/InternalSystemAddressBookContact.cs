/*
 * Saves a system address book contact through the inherited _dbAccess, passing the caller's update
 * flag through unchanged and returning the accessor's result.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
   public class InternalSystemAddressBookContact : InternalBase
   {
      #region Constructor
      public InternalSystemAddressBookContact(Configuration configuration, string userId)
         : base(configuration, userId)
      {
      }
      #endregion

      public bool Save( bool update )
      {
         return _dbAccess.Save( this, update );
      }
   }
}
