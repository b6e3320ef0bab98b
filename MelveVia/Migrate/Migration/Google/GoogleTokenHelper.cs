using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Cache;
using MelveVia.Migrate.Migration.Core.Enums;
using NLog;

namespace MelveVia.Migrate.Migration.Google;

/// <summary>
/// Keeps the Google access tokens issued for a user and scope set in the auth cache database
/// (CachedGoogleToken), per direction, so parallel workers reuse one token.
/// </summary>
public class GoogleTokenHelper : IGoogleAccessTokenCache
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(GoogleTokenHelper));
    private readonly Configuration _configuration;
    private readonly Direction _direction;

    public GoogleTokenHelper(Configuration configuration, Direction direction)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        _configuration = configuration;
        _direction = direction;
    }

    /// <summary>
    /// The name of the lock guarding one cached token: a hash of the user, scopes and direction.
    /// </summary>
    public string BuildHashedTokenId(string email, string scope)
    {
        return $"Global\\GoogleToken-{StringUtil.SHA1($"{email}|{scope}|{_direction}")}";
    }

    public void OAuth2TokenIssued(string email, string scope, string token, DateTime expires)
    {
        try
        {
            new CachedGoogleToken(_configuration, email, scope, _direction) { Token = token, Expiry = expires }.Save();
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, "The Google token of {Email} could not be cached", email);
        }
    }

    public CachedGoogleAccessTokenValue GetToken(string email, string scope)
    {
        return GetToken(_configuration, email, scope, _direction);
    }

    /// <summary>
    /// The cached token of the user and scopes, or null when none is stored or the cache cannot be
    /// read.
    /// </summary>
    public static CachedGoogleAccessTokenValue GetToken(Configuration configuration, string email, string scope, Direction direction)
    {
        try
        {
            var cached = new CachedGoogleToken(configuration, email, scope, direction);
            return cached.Load(cached.Id)
                ? new CachedGoogleAccessTokenValue { Token = cached.Token, Expiry = cached.Expiry }
                : null;
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, "The cached Google token of {Email} could not be read", email);
            return null;
        }
    }
}
