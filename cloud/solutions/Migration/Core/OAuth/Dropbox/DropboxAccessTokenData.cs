using System;

namespace cloud.solutions.Migration.Core.OAuth.Dropbox
{
    /// <summary>
    /// Data Transfer Object for returning token data.
    /// </summary>
    public class DropboxAccessTokenData
    {
        #region Private Variables
        private string _accessToken;
        /// <summary>
        /// Non-nullable, unlike the cache's ExpiredAtUtc; an unset value reads as
        /// DateTime.MinValue, which looks already expired.
        /// </summary>
        private DateTime _expiredAtUtc;
        /// <summary>
        /// Composite key identifying the token; ObtainDropboxAccessTokenParameters.BuildKey
        /// produces such a key from the code, verifier and challenge.
        /// </summary>
        private string _key;
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DropboxAccessTokenData"/> class.
        /// </summary>
        public DropboxAccessTokenData()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        /// <value>The access token.</value>
        public string AccessToken
        {
            get { return _accessToken; }
            set { _accessToken = value; }
        }

        /// <summary>
        /// Gets or sets the expired at UTC.
        /// </summary>
        /// <value>The expired at UTC.</value>
        public DateTime ExpiredAtUtc
        {
            get { return _expiredAtUtc; }
            set { _expiredAtUtc = value; }
        }

        /// <summary>
        /// Gets or sets the composite key.
        /// </summary>
        /// <value>The composite key.</value>
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }
        #endregion
    }
}
