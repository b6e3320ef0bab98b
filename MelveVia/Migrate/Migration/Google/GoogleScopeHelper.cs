/*
 * Builds a user-facing error text asking to check the enabled APIs and OAuth 2.0 scopes. For mail
 * calls, it adds the mail scopes that ServiceBase lists for the configured direction.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google
{
    public class GoogleScopeHelper
    {
        public GoogleScopeHelper()
        {
        }

        public static string GetScopeErrorMessage(Configuration configuration, bool? isExport, ScopeMessageType scope = ScopeMessageType.Unknown)
        {
            var message = $"Please check you have enabled APIs and setup all required OAuth 2.0 scopes. ";
            var mailScopeMessage = "";

            // If isExport is null or the scope is not Mail, only the base message is returned,
            // including its trailing space.
            if (scope == ScopeMessageType.Mail && isExport.HasValue)
            {
                mailScopeMessage = "Based on your settings, the following mail scopes need to be enabled : " +
                                   ServiceBase.GetMailScopes(configuration, isExport.Value);
            }
            message += mailScopeMessage;
            return message;
        }
    }
}
