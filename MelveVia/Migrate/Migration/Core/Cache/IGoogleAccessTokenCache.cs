/*
 * Declares a cache of Google OAuth2 access tokens, keyed by email and scope, each with an expiry
 * time.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.Cache
{
    public interface IGoogleAccessTokenCache
    {
        string BuildHashedTokenId(string email, string scope);

        void OAuth2TokenIssued(string email, string scope, string token, DateTime expires);  

        CachedGoogleAccessTokenValue GetToken(string email, string scope);
    }
}
