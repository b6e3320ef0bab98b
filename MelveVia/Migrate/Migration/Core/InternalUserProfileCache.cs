/*
 * Follows the same record pattern as the string cache, but values are UserProfile objects; Items
 * and SuspendedItems are both keyed by string and marked LongText. The "_UserProfileCache" suffix
 * keeps the user id apart from InternalUserCache's "_UserCache" for the same name, e.g. "src"
 * becomes "src_UserProfileCache", and Save always passes update as true.
 */
namespace MelveVia.Migrate.Migration.Core
{
   using MelveVia.Migrate.Common;
   using MelveVia.Migrate.Migration.Core.MaaS.Models;

   using System.Collections.Generic;

   /// <summary>
   /// Tool to hold cached data.
   /// </summary>
   public class InternalUserProfileCache : InternalBase
   {
      #region Properties

      /// <summary>
      /// Collection of cached items.
      /// </summary>
      private Dictionary<string, UserProfile> _items = new Dictionary<string, UserProfile>();
      [LongText(true)]
      public Dictionary<string, UserProfile> Items
      {
         get { return _items; }
         set { _items = value; }
      }

      private Dictionary<string, UserProfile> _suspendedItems = new Dictionary<string, UserProfile>();
      [LongText(true)]
      public Dictionary<string, UserProfile> SuspendedItems
      {
         get { return _suspendedItems; }
         set { _suspendedItems = value; }
      }
      #endregion

      #region Constructor

      public InternalUserProfileCache(Configuration configuration, string name)
         : base(configuration, name + "_UserProfileCache", null)
      {
         Id = System.Guid.Empty.ToString();
      }

      #endregion

      #region Methods

      public virtual bool Load()
      {
         // Builds the accessor for UserId only when none exists, then loads the record with the
         // fixed Id set in the constructor.
         if (_dbAccess == null)
            CreateDbAccessors(UserId);
         return _dbAccess.Load(this, System.Guid.Empty.ToString());
      }

      public override bool Save()
      {
         if (_dbAccess == null)
            CreateDbAccessors(UserId);
         return _dbAccess.Save(this, true);
      }

      /// <summary>
      /// Removes all items from the tool.
      /// </summary>
      public void Clear()
      {
         // A no-op until Load or Save has created the accessor.
         if (_dbAccess != null)
            _dbAccess.Clear();
      }

      #endregion
   }
}
