/*
 * Maps a token reply to a plain object through Newtonsoft.Json. Its JsonProperty attributes bind
 * the snake_case names token_type, expires_in, access_token and refresh_token, the fields of an
 * OAuth 2.0 token response, to PascalCase properties.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core
{
    public class TokenBase
    {
        private string _tokenType;
        private int _expiriesIn;
        private string _accessToken;
        private string _refreshToken;

        [JsonProperty("token_type")]
        public string TokenType
        {
            get => _tokenType;
            set => _tokenType = value;
        }

        /// <summary>
        /// A reply without expires_in leaves ExpiresIn at 0.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn
        {
            get => _expiriesIn;
            set => _expiriesIn = value;
        }

        [JsonProperty("access_token")]
        public string AccessToken
        {
            get => _accessToken;
            set => _accessToken = value;
        }

        [JsonProperty("refresh_token")]
        public string RefreshToken
        {
            get => _refreshToken;
            set => _refreshToken = value;
        }
    }
}
