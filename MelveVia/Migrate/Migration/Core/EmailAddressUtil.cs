/*
 * Builds a lower-cased email address from a user name and a domain.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

public static class EmailAddressUtil
{
    public static string GetEmail(string user, string domain)
    {
        if (StringUtil.IsValidEmail(user))
        {
            return user.ToLowerInvariant();
        }
        else
        {
            return (user + "@" + domain).ToLowerInvariant();
        }
    }
}
