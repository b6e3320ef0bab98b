using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.SharePoint.Export
{
    /// <summary>
    /// Maps role types to access ranks. Only the ordering of the numbers matters; the gaps carry no
    /// meaning.
    /// </summary>
    public static class SharePointRoleRank
    {
        /// <summary>
        /// Returns the access rank of a role type, used to choose the effective role of a
        /// member holding multiple role bindings.  Higher = more powerful.
        /// Guest/external sharees are ranked lowest.
        /// </summary>
        public static int GetAccessRank(SharePointRoleType roleType)
        {
            switch (roleType)
            {
                case SharePointRoleType.FullControl: return 100;
                case SharePointRoleType.Edit: return 70;
                case SharePointRoleType.Contribute: return 60;
                // DesignManage is ranked below Contribute and Edit but above Read.
                case SharePointRoleType.DesignManage: return 55;
                case SharePointRoleType.Read: return 50;
                case SharePointRoleType.ContributeWithoutDelete: return 20;
                case SharePointRoleType.View: return 15;
                case SharePointRoleType.Limited: return 5;
                case SharePointRoleType.Guest: return 1;  // External sharees: lowest access rank
                // Role types that are not listed, AnonymousLink among them, rank 0. This is the
                // same starting value the role extractor uses, so they never count as the best
                // role.
                default: return 0;
            }
        }
    }
}
