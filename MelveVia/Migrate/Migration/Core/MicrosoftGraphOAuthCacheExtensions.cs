/*
 * Reads, writes and removes the cached Microsoft Graph OAuth token for a configuration and
 * identifier through MicrosoftGraphOAuthCache, logging and rethrowing any failure. It also works
 * out which default scopes a granted scope string still lacks, using a static default set that
 * callers can replace.
 */
using MelveVia.Migrate.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core;

static class MicrosoftGraphOAuthCacheExtensions
{
    static readonly Logger _logger = LogManager.GetLogger("LegacyMigrationApiServiceCache");

    /// <summary>
    /// Shared by all callers; ResolveApplicationScopes overwrites it whenever it receives a
    /// non-null set, and every later call then sees that set.
    /// </summary>
    static HashSet<string> _defaultScopes =
    [
        "user.read"
    ];

    public static MicrosoftGraphOAuthCache LoadMicrosoftGraphOAuthCache(
        Configuration configuration,
        string identifier)
    {
        ThrowIf.Argument.IsNull(configuration);
        ThrowIf.Argument.IsEmpty(identifier);

        try
        {
            var cache = new MicrosoftGraphOAuthCache(configuration, identifier);

            var load = cache.Load(cache.Id);

            // A cache that fails to load yields null rather than a partly filled cache object.
            return load ? cache : null;
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "Getting WeBo client settings from file cache failed. Message: {0}", exception.Message);
            throw;
        }
    }

    public static void SaveMicrosoftGraphOAuthCache(
        Configuration configuration,
        string identifier,
        MicrosoftGraphToken microsoftGraphToken)
    {
        ThrowIf.Argument.IsNull(configuration);
        ThrowIf.Argument.IsNull(microsoftGraphToken);
        ThrowIf.Argument.IsEmpty(identifier);

        try
        {
            // A missing refresh token or scope is stored as an empty string, and each save gets a
            // fresh Locker GUID.
            var cache = new MicrosoftGraphOAuthCache(configuration, identifier)
            {
                AccessToken = microsoftGraphToken.AccessToken,
                ExpiresIn = microsoftGraphToken.ExpiresIn,
                RefreshToken = !string.IsNullOrEmpty(microsoftGraphToken.RefreshToken) ? microsoftGraphToken.RefreshToken : string.Empty,
                Scope = !string.IsNullOrEmpty(microsoftGraphToken.Scope) ? microsoftGraphToken.Scope : string.Empty,
                TokenType = microsoftGraphToken.TokenType,
                Locker = Guid.NewGuid().ToString()
            };

            cache.Save();
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "Saving Microsoft Graph client settings failed. Message: {0}", exception.Message);
            throw;
        }
    }

    public static void ClearMicrosoftGraphOAuthCacheUsingFile(Configuration configuration)
    {
        ThrowIf.Argument.IsNull(configuration);

        DatabaseCreator.SQLiteClearAllPools();

        var fileName = configuration.StorageContext.GetAuthCacheFileName(configuration.ApplicationName, null);

        if (File.Exists(fileName))
        {
            File.Delete(fileName);
        }
    }

    public static string ResolveApplicationScopes(string scope, HashSet<string> scopes)
    {
        if (scopes != null)
        {
            _defaultScopes = scopes;
        }

        if (string.IsNullOrEmpty(scope))
        {
            return string.Join(" ", _defaultScopes);
        }

        // Returns the defaults not already present in scope, compared case-sensitively. For
        // example, defaults {user.read, mail.read} and scope "user.read" give "mail.read"; if
        // nothing is missing, the result is an empty string.
        var existing = scope.Split([' '], StringSplitOptions.RemoveEmptyEntries);
        var difference = _defaultScopes.Except(existing);

        return string.Join(" ", difference);
    }
}
