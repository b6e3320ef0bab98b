using System;

namespace MelveVia.Migrate.Migration.Core.Cache
{
    /// <summary>
    /// Plain holder of an access token and its expiry time.
    /// </summary>
    public class CachedGoogleAccessTokenValue
    {
        /// <summary>
        /// The access token.
        /// </summary>
        private string _mtoken;

        /// <summary>
        /// When the token expires.
        /// </summary>
        private DateTime _mexpiry;

        /// <summary>
        /// Get or set the access token.
        /// </summary>
        public string Token
        {
            get { return _mtoken; }
            set { _mtoken = value; }
        }

        /// <summary>
        /// When the access token expires.
        /// </summary>
        public DateTime Expiry
        {
            get { return _mexpiry; }
            set { _mexpiry = value; }
        }
    }
}
