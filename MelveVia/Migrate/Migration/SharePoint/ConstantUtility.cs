namespace MelveVia.Migrate.Migration.SharePoint
{
    /// <summary>
    /// Values of the on-premises SharePoint admin service: the Central Administration pages it
    /// reads (paths taken from the members' names; the admin service parses the groups, users and
    /// site-collection tables out of their HTML), the profile placeholder and the site-creation lock
    /// name.
    /// </summary>
    public static class ConstantUtility
    {
        /// <summary>
        /// Stands for a profile property that is absent or empty.
        /// </summary>
        public const string NoValueFound = "NoValueFound";

        /// <summary>
        /// Prefix of the mutex name that serialises OneDrive site creation per domain.
        /// </summary>
        public const string SiteCreationLockToken = "SharePointSiteCreation_";

        public const string User = "/_layouts/15/User.aspx?Obj=User";
        public const string UserCollectionDetails = "/_admin/SiteCollectionUsers.aspx?SiteId=";
        public const string SiteUrlFromSiteCollection = "/_admin/SiteCollectionGroups.aspx?SiteId=";
        public const string _Layouts15AdminaspxPageOListSiteCollectionFeatures = "&Source=/_layouts/15/admin.aspx?Page=0&List=SiteCollectionFeatures";

        public static class BrowseLDAPDistributionGroups
        {
            public const string DistributionGroupBrowse = "Browse=LDAPDistributionGroups";
            public const string DistributionGroupSelectionPage = "Page=DistributionGroupSelection";
        }
    }
}
