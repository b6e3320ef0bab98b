/*
 * Reads and writes the Dropbox auth records (OAuth token and PKCE pair, each keyed by user email)
 * and the cache of InternalDropboxItem records. The auth methods catch every exception and log it
 * at debug level. Loads return null on failure and saves fail silently, so a caller cannot tell a
 * missing record from a database error.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using MelveVia.Migrate.Migration.Core.Attributes;

namespace MelveVia.Migrate.Migration.Core;

public static class DropboxDatabaseHelper
{
    private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("MelveVia.Migrate.Migration.Core.MicrosoftGraphHelper");

    /// <summary>
    /// Builds a record keyed by the email and fills it from storage; returns null if no record is
    /// found or the load throws.
    /// </summary>
    public static DropboxOAuthCache GetToken(Configuration configuration, string email)
    {
        try
        {
            var auth = new DropboxOAuthCache(configuration, email);
            return auth.Load(auth.Id) ? auth : null;
        }
        catch (Exception ex)
        {
            Logger.Debug("The database could not be found to get the Dropbox OAuth Token: {0}.", ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Writes a new record for the email with the given fields. ExpiredAtUtc is not set here, so it
    /// keeps the default DateTime.
    /// </summary>
    public static void SaveToken(Configuration configuration, string email, string accessToken, string tokenType,
        string teamId, string refreshToken, int expiresIn)
    {
        try
        {
            var dropboxItem = new DropboxOAuthCache(configuration, email)
            {
                AccessToken = accessToken,
                TokenType = tokenType,
                TeamId = teamId,
                RefreshToken = refreshToken,
                ExpiresIn = expiresIn
            };

            dropboxItem.Save();
        }
        catch (Exception ex)
        {
            Logger.Debug("Could not write Dropbox OAuth Token to database: {0}.", ex.Message);
        }
    }

    /// <summary>
    /// Copies every token field, including ExpiredAtUtc, into a fresh record keyed by the given
    /// email, not by token.Id.
    /// </summary>
    public static void SaveToken(Configuration configuration, string email,
        DropboxOAuthCache token)
    {
        try
        {
            var dropboxItem = new DropboxOAuthCache(configuration, email)
            {
                AccessToken = token.AccessToken,
                TokenType = token.TokenType,
                TeamId = token.TeamId,
                RefreshToken = token.RefreshToken,
                ExpiresIn = token.ExpiresIn,
                ExpiredAtUtc = token.ExpiredAtUtc
            };

            dropboxItem.Save();
        }
        catch (Exception ex)
        {
            Logger.Debug("Could not write Dropbox OAuth Token to database: {0}.", ex.Message);
        }
    }

    public static DropboxPKCE GetDropboxPKCE(Configuration configuration, string email)
    {
        try
        {
            var pkce = new DropboxPKCE(configuration, email);
            return pkce.Load(pkce.Id) ? pkce : null;
        }
        catch (Exception ex)
        {
            Logger.Debug("The database could not be found to get the Dropbox OAuth Token: {0}.", ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Only the challenge and verifier are copied from token. Id and UserId are set to the email,
    /// and each save gets a new Locker GUID.
    /// </summary>
    public static void SaveDropboxPKCE(Configuration configuration, string email, DropboxPKCE token)
    {
        try
        {
            var dropboxItem = new DropboxPKCE(configuration, email)
            {
                CodeChallenge = token.CodeChallenge,
                CodeVerifier = token.CodeVerifier,
                UserId = email,
                Id = email,
                Locker = Guid.NewGuid().ToString()
            };

            dropboxItem.Save();
        }
        catch (Exception ex)
        {
            Logger.Debug("Could not write Dropbox OAuth Token to database: {0}.", ex.Message);
        }
    }
    
    /// <summary>
    /// The SQLite pools are cleared before the cache file is deleted, so that pooled connections do
    /// not keep the file open. A missing file is not an error.
    /// </summary>
    public static void Clear(Configuration configuration)
    {
        DatabaseCreator.SQLiteClearAllPools();
        var fileName =
            configuration.StorageContext.GetAuthCacheFileName(configuration.ApplicationName, "dropbox");
        if (System.IO.File.Exists(fileName))
        {
            System.IO.File.Delete(fileName);
        }
    }

    /// <summary>
    /// Matches one column against value using SQLite's NOCASE collation, so ASCII letter case is
    /// ignored.
    /// </summary>
    public static List<InternalDropboxItem> GetDropboxItem(IDbAccess dbAccess, string name, string value)
    {
        var constraints = new List<DbConstraint>
        {
            new()
            {
                Name = name,
                Value = value,
                CollatingSequence = "NOCASE"
            }
        };

        return dbAccess.GetObjects<InternalDropboxItem>(constraints);
    }

    /// <summary>
    /// Items are stored under the SHA1 of their path. Returns null for an empty path or when no
    /// record exists.
    /// </summary>
    public static InternalDropboxItem GetInternalDropboxItemById(IDbAccess dbAccess, string path,
        Configuration configuration, string userId)
    {
        if (!string.IsNullOrEmpty(path))
        {
            var iFileItem = new InternalDropboxItem(configuration, userId);
            if (dbAccess.Load(iFileItem, path.SHA1()))
            {
                return iFileItem;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns true for any non-null item, whatever Save reports; only null gives false.
    /// </summary>
    public static bool AddUpdateItemCache(InternalDropboxItem item)
    {
        if (item != null)
        {
            item.Save(true);

            return true;
        }

        return false;
    }
}
