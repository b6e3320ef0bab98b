/*
 * Names a skip record by the id passed to the constructor; the parameterless Load forwards that Id
 * to the inherited Load(string).
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
   public class InternalSkipItem : InternalValueBase
   {
      public InternalSkipItem(Configuration configuration, string userId, string id)
         : base(configuration, userId)
      {
         Id = id;
      }

      public bool Load()
      {
         return Load(Id);
      }

   }
}
