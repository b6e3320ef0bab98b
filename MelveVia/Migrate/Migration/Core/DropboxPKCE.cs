/*
 * A stored PKCE code verifier and challenge for one user, keyed by email through Id, used to
 * finish the Dropbox OAuth flow. Locker gets a fresh GUID on each save through
 * DropboxDatabaseHelper.
 */
using MelveVia.Migrate.Migration.Core.Attributes;

namespace MelveVia.Migrate.Migration.Core;

public class DropboxPKCE : InternalBase
{
    private string _codeVerifier;
    private string _codeChallenge;
    private string _locker;

    public DropboxPKCE(Configuration configuration, string userEmail) :
        base(configuration, userEmail)
    {
        Id = userEmail;
    }

    public DropboxPKCE()
    {
    }

    public string CodeVerifier { get => _codeVerifier; set => _codeVerifier = value; }
    public string CodeChallenge { get => _codeChallenge; set => _codeChallenge = value; }
    public string Locker { get => _locker; set => _locker = value; }
    
    /// <summary>
    /// Routes the parameterless Save to the base Save(true) overload, like DropboxOAuthCache.
    /// </summary>
    public override bool Save()
    {
        return Save(true);
    }

    public void Clear()
    {
        _dbAccess?.Clear();
    }
}
