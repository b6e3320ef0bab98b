/*
 * In-memory set of an access token, its expiry and a key, with no storage base. The expiry is not
 * nullable, so if it is never set it reads as DateTime.MinValue.
 */
namespace MelveVia.Migrate.Migration.Core.OAuth.Microsoft
{
    using System;

    public class MicrosoftAccessTokenData
    {
        private string _accessToken;

        private DateTime _expiredAtUtc;

        private string _key;

        public MicrosoftAccessTokenData()
        {
            
        }

        public string AccessToken { get => _accessToken; set => _accessToken = value; }

        public DateTime ExpiredAtUtc { get => _expiredAtUtc; set => _expiredAtUtc = value; }

        public string Key { get => _key; set => _key = value; }
    }
}
