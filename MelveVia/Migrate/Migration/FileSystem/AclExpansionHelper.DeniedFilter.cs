using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.FileSystem;

public partial class AclExpansionHelper
{
    private sealed partial class DeniedFilter
    {
        /// <summary>
        /// An item is denied when its user, as written or as its simple identity (no domain), is in
        /// the denied set; the set's own comparer decides the case rule.
        /// </summary>
        public bool IsDenied(AclItem item)
        {
            if (item == null || string.IsNullOrWhiteSpace(item.User))
            {
                return false;
            }
            return DeniedIdentities.Contains(item.User) || DeniedIdentities.Contains(ExtractSimpleIdentity(item.User));
        }
    }
}
