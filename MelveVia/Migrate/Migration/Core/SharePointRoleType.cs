namespace MelveVia.Migrate.Migration.Core
{
    // https://docs.microsoft.com/en-us/previous-versions/office/sharepoint-server/ee554663%28v%3doffice.15%29
    public enum SharePointRoleType
    {
        /// <summary>
        /// The values are fixed numbers; System is 255, not the next in sequence.
        /// </summary>
        None = 0,
        Guest = 1,
        Reader = 2,
        Contributor = 3,
        WebDesigner = 4,
        Administrator = 5,
        Editor = 6,
        Reviewer = 7,
        RestrictedReader = 8,
        RestrictedGuest = 9,
        System = 255,

        // Values that callers name and that had no member of their own.
        ContributeWithoutDelete = 256,
        View = 257,
        Limited = 258,
        AnonymousLink = 259,

        // Other spellings that callers use for the values above.
        FullControl = Administrator,
        Edit = Editor,
        Contribute = Contributor,
        DesignManage = WebDesigner,
        Read = Reader,
        Owner = Reviewer,
    }
}
