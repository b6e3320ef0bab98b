/*
 * A stored Dropbox OAuth token record, keyed by user email through Id. The JSON names match the
 * snake_case fields of an OAuth token response, so the response can be read straight into this
 * type. ExpiredAtUtc has no JSON name, so it is stored apart from those response fields.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Attributes;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core;

public class DropboxOAuthCache : InternalBase
{
    /// <summary>
    /// String fields start empty instead of null, so an unset token reads as "".
    /// </summary>
    private string _accessToken = string.Empty;
    private string _teamId = string.Empty;
    private string _refreshToken = string.Empty;
    private int _expiresIn;
    private DateTime _expiredAtUtc;
    private string _tokenType = string.Empty;

    /// <summary>
    /// Id is set to the email, which is the key GetToken and SaveToken use to find the record.
    /// </summary>
    public DropboxOAuthCache(Configuration configuration, string userEmail) :
        base(configuration, userEmail)
    {
        Id = userEmail;
    }

    public DropboxOAuthCache()
    {
    }

    [JsonProperty(PropertyName = "access_token")]
    [LongText(true)]
    public string AccessToken
    {
        get => _accessToken;
        set => _accessToken = value;
    }

    [JsonProperty(PropertyName = "team_id")]
    public string TeamId
    {
        get => _teamId;
        set => _teamId = value;
    }

    [JsonProperty(PropertyName = "refresh_token")]
    [LongText(true)]
    public string RefreshToken
    {
        get => _refreshToken;
        set => _refreshToken = value;
    }

    [JsonProperty(PropertyName = "expires_in")]
    public int ExpiresIn
    {
        get => _expiresIn;
        set => _expiresIn = value;
    }

    /// <summary>
    /// AllowNull marks this column as nullable in storage, even though DateTime itself cannot be
    /// null.
    /// </summary>
    [AllowNull(true)]
    public DateTime ExpiredAtUtc
    {
        get => _expiredAtUtc;
        set => _expiredAtUtc = value;
    }

    [JsonProperty(PropertyName = "token_type")]
    public string TokenType
    {
        get => _tokenType;
        set => _tokenType = value;
    }

    /// <summary>
    /// Routes the parameterless Save to the base Save(true) overload.
    /// </summary>
    public override bool Save()
    {
        return Save(true);
    }

    /// <summary>
    /// Does nothing when _dbAccess is null.
    /// </summary>
    public void Clear()
    {
        _dbAccess?.Clear();
    }
}
