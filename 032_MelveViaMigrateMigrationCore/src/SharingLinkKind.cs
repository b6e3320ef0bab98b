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
        Flexible
    }
}
