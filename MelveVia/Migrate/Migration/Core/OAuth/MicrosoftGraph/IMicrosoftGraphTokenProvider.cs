/*
 * Reads and saves Microsoft Graph OAuth tokens under a token identifier. One path goes through a
 * configuration, with or without a platform type. The other uses a SQL connection string, a
 * connection id and a key directly. Reads can return null.
 */
using System.Collections.Generic;

#nullable enable

namespace MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph
{
    public interface IMicrosoftGraphTokenProvider
    {
        MicrosoftGraphOAuthCache? GetToken(Configuration configuration, PlatformType platformType, string tokenIdentifier);
        MicrosoftGraphOAuthCache? GetToken(string sqlConnectionString, int connectionId, string tokenIdentifier, string key);
        void SaveToken(Configuration configuration, PlatformType platformType, string tokenIdentifier, MicrosoftGraphToken microsoftGraphToken);
        void SaveToken(Configuration configuration, string tokenIdentifier, MicrosoftGraphToken microsoftGraphToken);
        void SaveTokenForConnection(int connectionId, string connectionString, string key, string tokenIdentifier, MicrosoftGraphToken microsoftGraphToken);
        /// <summary>
        /// Checks a scope string, optionally against a set of required scopes, and returns a
        /// string.
        /// </summary>
        string ValidateDelegatedScopes(string validateScopes, HashSet<string>? requiredScopes = null);
    }
}
