/*
 * Holds a user's integer ID and a name-to-value field map; the values are untyped objects and need
 * casting.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom
{
    public class UserCsom
    {
        #region properties
        public int Id { get; set; }
        public Dictionary<string, object> FieldValues { get; set; }
        #endregion
    }
}
