/*
 * Reads and writes Microsoft Graph OAuth tokens through MicrosoftGraphOAuthCache, keyed by a token
 * identifier, and can delete the stored auth cache file. GetToken and OAuth2TokenSave each build a
 * cache object from the configuration and the identifier, then load or save it. Failures are
 * logged and rethrown. Clear calls DatabaseCreator.SQLiteClearAllPools before it deletes the file.
 * ValidateDelegatedScopes checks granted scopes against a static required-scope set that any
 * caller can replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MelveVia.Migrate.Common;

using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public static class MicrosoftGraphTokenHelper
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(MicrosoftGraphTokenHelper));

        /// <summary>
        /// Shared by every call to ValidateDelegatedScopes; a non-null requiredScopes argument
        /// replaces it for all later calls, not just the current one.
        /// </summary>
        private static HashSet<string> _requiredScopes = new HashSet<string> { "Files.Read.All" };

        public static MicrosoftGraphOAuthCache GetToken(Configuration configuration, string tokenIdentifier)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(tokenIdentifier, nameof(tokenIdentifier));
            try
            {
                MicrosoftGraphOAuthCache microsoftGraphOAuthCache = new MicrosoftGraphOAuthCache(configuration, tokenIdentifier);
                // Load receives the cache's own Id; a false result means no stored token, and the
                // caller gets null instead of an exception.
                if (microsoftGraphOAuthCache.Load(microsoftGraphOAuthCache.Id))
                    return microsoftGraphOAuthCache;
                return null;
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "GetToken encountered an error: {0}", exception.Message);
                // A bare throw keeps the original stack trace after the error is logged.
                throw;
            }
        }

        public static void OAuth2TokenSave(Configuration configuration, string tokenIdentifier, MicrosoftGraphToken microsoftGraphToken)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(microsoftGraphToken, nameof(microsoftGraphToken));
            ThrowIf.Argument.IsEmpty(tokenIdentifier, nameof(tokenIdentifier));
            try
            {
                MicrosoftGraphOAuthCache microsoftGraphOAuthCache = new MicrosoftGraphOAuthCache(configuration, tokenIdentifier)
                {
                    AccessToken = microsoftGraphToken.AccessToken,
                    ExpiresIn = microsoftGraphToken.ExpiresIn,
                    RefreshToken = !string.IsNullOrEmpty(microsoftGraphToken.RefreshToken) ? microsoftGraphToken.RefreshToken : string.Empty,
                    Scope = !string.IsNullOrEmpty(microsoftGraphToken.Scope) ? microsoftGraphToken.Scope : string.Empty,
                    TokenType = microsoftGraphToken.TokenType,
                    Locker = Guid.NewGuid().ToString()
                };
                microsoftGraphOAuthCache.Save();
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "OAuth2TokenSave encountered an error: {0}", exception.Message);
                throw;
            }
        }

        public static void Clear(Configuration configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            DatabaseCreator.SQLiteClearAllPools();
            // The name comes from nameof, so the file named for the Destination platform is the
            // target; if that file is absent, nothing is deleted and no error is raised.
            var authDbName = configuration.StorageContext.GetAuthCacheFileName(configuration.ApplicationName, nameof(PlatformType.Destination));
            if (Pri.LongPath.File.Exists(authDbName))
            {
                Pri.LongPath.File.Delete(authDbName);
            }
        }
        /// <summary>
        /// Validates that a space-separated list of delegated scopes contains all required scopes.
        /// </summary>
        /// <param name="validateScopes">
        /// A space-separated string of scopes that need to be validated (e.g., "Files.Read.All Files.ReadWrite.All").
        /// </param>
        /// <returns>
        /// A string of missing required scopes separated by spaces if any are missing; otherwise, returns an empty string.
        /// </returns>
        public static string ValidateDelegatedScopes(string validateScopes, HashSet<string> requiredScopes = null)
        {
            if (requiredScopes is object)
            {
                _requiredScopes = requiredScopes;
            }
            // Null or empty input counts as no granted scopes, so every required scope is reported
            // as missing.
            if (string.IsNullOrEmpty(validateScopes))
            {
                return string.Join(" ", _requiredScopes);
            }
            // RemoveEmptyEntries handles repeated spaces. Except compares with the default
            // case-sensitive string equality, whatever comparer the required set uses, and returns
            // each missing scope once.
            string[] scopes = validateScopes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<string> missingScopes = _requiredScopes.Except(scopes);

            // Example: with {Files.Read.All} required, the input "User.Read  Files.Read.All"
            // returns an empty string, while "files.read.all" returns "Files.Read.All".
            return string.Join(" ", missingScopes);
        }
    }
}
