/*
 * Contract for reading, saving and requesting Dropbox OAuth tokens for the export admin, and for
 * choosing a lock manager.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox;

namespace MelveVia.Migrate.Migration.Dropbox.Interfaces
{
    public interface IDropboxTokensWrapper
    {
        IDropboxTokens GetTokens();
        void SaveToken(string email, DropboxOAuthCache token);
        DropboxOAuthCache GetToken();
        bool IsTeamMemberFileAccessToken { get; }
        string TeamMemberFileAccessToken { get; }
        /// <summary>
        /// isAuthorizationCode selects a code exchange instead of a refresh.
        /// </summary>
        DropboxOAuthCache TokenRequest(string adminEmail, string refreshToken, string teamId, string codeVerifier, string clientId, bool isAuthorizationCode = false);
        IGlobalLockManager BuildLockManager();
    }
}
