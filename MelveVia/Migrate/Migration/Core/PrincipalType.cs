/*
 * Principal kind with fixed numbers: a user is 0 and a group is 1.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public enum PrincipalType
    {
        User = 0,
        Group = 1
    }
}
