namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    /// <summary>
    /// The scopes of a resolved SharePoint principal, as the user and group map of a Migration API
    /// package reads them (site groups are its groups; people are users; directory groups are users
    /// that are domain groups), and the user list's field names.
    /// </summary>
    public static class ApiConstant
    {
        /// <summary>
        /// A site collection's own SharePoint group.
        /// </summary>
        public const string ScopeSiteCollection = "DomainGroup";

        public const string USER_EMAIL = "EMail";
        public const string IS_SITE_ADMIN = "IsSiteAdmin";
        public const string IsShareByEmailGuestUser = "IsShareByEmailGuestUser";
    }

    /// <summary>
    /// The scope of a person signed in through the directory.
    /// </summary>
    public static class Constant
    {
        public const string ScopeAzureAd = "UserDatabase";
    }

    /// <summary>
    /// The scope of a directory security group, whose login carries the tenant prefix.
    /// </summary>
    public static class SharePointLoginPrefix
    {
        public const string Sp = "sp";
    }
}
