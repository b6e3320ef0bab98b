namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Who may post to a group.
    /// </summary>
    public enum GroupPermissionLevel
    {
        None,
        Member,
        OnlyDomainUsers,
        All,
        Write
    }
}
