/*
 * Dropbox token manager with an Initialize call. It exposes the PKCE data, the OAuth cache and the
 * team-member file access token, returns a token, and checks whether the cached access token is
 * valid.
 */
#nullable enable

namespace MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Interfaces
{
    public interface IDropboxTokenManager
    {
        void Initialize();
        DropboxPKCE DropboxPKCE { get; }
        DropboxOAuthCache DropboxOAuthCache { get; }
        bool IsTeamMemberFileAccessToken { get; }
        string TeamMemberFileAccessToken { get; }
        string GetToken();
        bool CheckCachedAccessTokenValid();
    }
}
