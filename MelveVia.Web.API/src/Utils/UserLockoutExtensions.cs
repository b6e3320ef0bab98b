/*
 * Decides if a user is permanently locked out: lockout must be enabled and its end set at or after
 * year 9000.
 */
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.Utils
{
    public static class UserLockoutExtensions
    {
        private static readonly DateTimeOffset PermanentLockoutThreshold = new DateTimeOffset(9000, 1, 1, 0, 0, 0, TimeSpan.Zero);

        public static bool IsPermanentlyLockedOut(this UserEntry user)
        {
            return user.LockoutEnabled
                   && user.LockoutEnd.HasValue
                   && user.LockoutEnd.Value >= PermanentLockoutThreshold;
        }
    }
}
