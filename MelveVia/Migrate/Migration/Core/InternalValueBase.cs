using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
   /// <summary>
   /// Base element class that has a single text value.
   /// </summary>
   public class InternalValueBase : InternalBase
   {
      #region ATTRIBUTES

      private string _value = string.Empty;
      /// <summary>
      /// Virtual so a subclass such as the signature can derive the returned value from other
      /// state.
      /// </summary>
      public virtual string Value
      {
         get
         {
            return _value;
         }
         set
         {
            _value = value;
         }
      }
      #endregion

      #region CONSTRUCTOR

      public InternalValueBase(Configuration configuration, string userId)
         : base(configuration, userId)
      {
      }

      /// <summary>
      /// For values that belong to no particular user row (the user id is left null).
      /// </summary>
      public InternalValueBase(Configuration configuration)
         : this(configuration, null)
      {
      }
      #endregion
   }
}
