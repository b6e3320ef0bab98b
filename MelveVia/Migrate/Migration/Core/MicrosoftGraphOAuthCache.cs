/*
 * Holds a Microsoft Graph OAuth token as a record keyed by an identifier; its JSON names are those
 * of an OAuth 2.0 token response, so that response's fields map onto these properties by name.
 */
using MelveVia.Migrate.Common;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Stored Microsoft Graph OAuth token, one per token identifier, in the auth cache.
    /// </summary>
    public class MicrosoftGraphOAuthCache : InternalBase
    {
        /// <summary>
        /// The identifier becomes Id; the base gets the class name as its second argument.
        /// </summary>
        public MicrosoftGraphOAuthCache(Configuration configuration, string identifier) : base(configuration, nameof(MicrosoftGraphOAuthCache))
        {
            base.Id = identifier;
        }

        public MicrosoftGraphOAuthCache()
        {
        }

        [JsonProperty(PropertyName = "access_token")]
        [LongText(true)]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "refresh_token")]
        [LongText(true)]
        public string RefreshToken { get; set; } = string.Empty;

        /// <summary>
        /// A lifetime in seconds, as the OAuth response gives it, not an expiry time.
        /// </summary>
        [JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty(PropertyName = "scope")]
        public string Scope { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }

        public string Locker { get; set; }
    }
}
