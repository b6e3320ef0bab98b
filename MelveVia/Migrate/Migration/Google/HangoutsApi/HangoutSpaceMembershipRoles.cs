/*
 * Holds the three membership role strings, default, member and manager, as static fields.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Google.HangoutsApi
{
    public class HangoutSpaceMembershipRoles
    {
        public static string DEFAULT = "default";
        public static string MEMBER = "member";
        public static string MANAGER = "manager";
    }
}
