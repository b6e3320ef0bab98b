/*
 * Sharing link roles are numbered from 1, so the default value 0 names no member.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public enum SharingLinkRole
    {
        View = 1,
        Edit = 2
    }
}
