#nullable enable

namespace MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Interfaces
{
    /// <summary>Backing store for Dropbox PKCE + per-email access tokens. See <see cref="IDropboxTokenManager"/>.</summary>

    public interface IDropboxTokensWrapper
    {
        IDropboxTokens GetTokens();
        /// <summary>
        /// Tokens are saved per email address.
        /// </summary>
        DropboxOAuthCache GetToken();
        void SaveToken(string email, DropboxOAuthCache token);
        bool IsTeamMemberFileAccessToken { get; }
        string TeamMemberFileAccessToken { get; }
        /// <summary>
        /// Returns null where no global lock manager is provided.
        /// </summary>
        IGlobalLockManager? BuildLockManager();
    }
}
