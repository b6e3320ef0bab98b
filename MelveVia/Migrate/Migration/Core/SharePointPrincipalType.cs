namespace MelveVia.Migrate.Migration.Core
{
    // https://docs.microsoft.com/en-us/previous-versions/office/sharepoint-server/ee558879(v%3Doffice.15)
    public enum SharePointPrincipalType
    {
        /// <summary>
        /// The values are bit flags, and All is the OR of the four kinds (1|2|4|8 = 15).
        /// </summary>
        None = 0,
        User = 1,
        DistributionList = 2,
        SecurityGroup = 4,
        SharePointGroup = 8,
        All = User | DistributionList | SecurityGroup | SharePointGroup,

        // Values that callers name and that had no member of their own.
        DomainGroup = 16,

        // Other spellings that callers use for the values above.
        Group = SharePointGroup,
    }
}
