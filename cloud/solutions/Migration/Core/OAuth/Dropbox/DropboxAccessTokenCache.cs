/*
 * A persisted record of an access token and an optional UTC expiry, stored through InternalBase in
 * the database named by Constants.CacheDatabase.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace cloud.solutions.Migration.Core.OAuth.Dropbox
{
    public class DropboxAccessTokenCache : InternalBase
    {
        private string _accessToken;
        private DateTime? _expiredAtUtc;

        /// <summary>
        /// Leaves both the token and the expiry null and binds no configuration or database access.
        /// </summary>
        public DropboxAccessTokenCache()
        {
        }

        /// <summary>
        /// Initializes the specified class and loads a class instance from the database.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="dbAccess">An optional database access manager</param>
        public DropboxAccessTokenCache(Configuration configuration, IDbAccess dbAccess = null)
            : base(configuration, Constants.CacheDatabase, dbAccess)
        {
        }
        
        [LongText(true)]
        public string AccessToken
        {
            get
            {
                return _accessToken;
            }
            set
            {
                _accessToken = value;
            }
        }

        /// <summary>
        /// Nullable, so a null value means no expiry time has been stored.
        /// </summary>
        public DateTime? ExpiredAtUtc
        {
            get
            {
                return _expiredAtUtc;
            }
            set
            {
                _expiredAtUtc = value;
            }
        }
    }
}
