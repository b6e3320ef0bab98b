/*
 * Identifies a principal by login name and integer ID, tagged with a SharePointPrincipalType that
 * tells which kind of principal it is.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom
{
    public class GroupCsom
    {
        #region properties
        public string LoginName { get; set; }
        public int Id { get; set; }
        public SharePointPrincipalType PrincipalType { get; set; }
        #endregion
    }
}
