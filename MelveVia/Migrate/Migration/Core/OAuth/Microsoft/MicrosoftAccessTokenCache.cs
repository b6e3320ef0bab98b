/*
 * Stored record of a Microsoft access token with its expiry and token type. It passes the name
 * "MicrosoftAPIOAuth" and an optional IDbAccess to InternalBase.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.OAuth.Microsoft
{
    using System;

    public class MicrosoftAccessTokenCache : InternalBase
    {
        private string _accessToken;

        private DateTime? _expiredAtUtc;

        private MicrosoftAccessTokenType _tokenType;

        public MicrosoftAccessTokenCache(Configuration configuration, IDbAccess dbAccess = null) : base(configuration, "MicrosoftAPIOAuth", dbAccess)
        {
        }

        [LongText(true)]
        public string AccessToken { get => _accessToken; set => _accessToken = value; }

        /// <summary>
        /// Nullable, so a record can exist without any expiry set.
        /// </summary>
        public DateTime? ExpiredAtUtc { get => _expiredAtUtc; set => _expiredAtUtc = value; }

        public MicrosoftAccessTokenType TokenType { get => _tokenType; set => _tokenType = value; }
    }
}
