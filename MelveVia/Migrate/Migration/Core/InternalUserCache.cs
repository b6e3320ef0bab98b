/*
 * Stores a cache of string key/value pairs, plus a separate SuspendedItems map, as one record per
 * name. The constructor passes name + "_UserCache" where the base expects a user id and fixes Id
 * to Guid.Empty, so for name "src" Load and Save address user "src_UserCache" with the same Id
 * every time. Load and Save create the database accessor on first use if none exists yet.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
   /// <summary>
   /// Tool to hold cached data.
   /// </summary>
   public class InternalUserCache : InternalBase
   {
      #region Properties

      /// <summary>
      /// Collection of cached items.
      /// </summary>
      private Dictionary<string, string> _items = new Dictionary<string, string>();
      [LongText(true)]
      public Dictionary<string, string> Items
      {
         get { return _items; }
         set { _items = value; }
      }

      private Dictionary<string, string> _suspendedItems = new Dictionary<string, string>();
      [LongText(true)]
      public Dictionary<string, string> SuspendedItems
      {
         get { return _suspendedItems; }
         set { _suspendedItems = value; }
      }
      #endregion

      #region Constructor

      public InternalUserCache(Configuration configuration, string name)
         : base(configuration, name + "_UserCache", null)
      {
         Id = System.Guid.Empty.ToString();
      }
      #endregion

      #region Methods
      #region Exchange 2k7
      public virtual bool Load()
      {
         if (_dbAccess == null)
            CreateDbAccessors(UserId);
         return _dbAccess.Load(this, System.Guid.Empty.ToString());
      }

      public override bool Save()
      {
         if (_dbAccess == null)
            CreateDbAccessors(UserId);
         // The update flag is passed as true on every call, whatever state the stored record is
         // in.
         return _dbAccess.Save(this, true);
      }

      #endregion

      /// <summary>
      /// Removes all items from the tool.
      /// </summary>
      public void Clear()
      {
         // Does not create the accessor, so calling Clear before any Load or Save does nothing.
         if (_dbAccess != null)
            _dbAccess.Clear();
      }
      #endregion
   }
}
