namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Uninitialized is 0, so it is the value of a kind that was never set.
    /// </summary>
    public enum SharingLinkKind
    {
        Uninitialized,
        Direct,
        OrganizationView,
        OrganizationEdit,
        AnonymousView,
        AnonymousEdit,
        Flexible,

        // Values that callers name and that had no member of their own.
        DirectEdit = 7,

        // Other spellings that callers use for the values above.
        Unknown = Uninitialized,
    }
}
