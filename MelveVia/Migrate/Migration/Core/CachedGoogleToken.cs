using System;
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Cached Google access token stored under the admin id, one record per user, scope and
    /// direction.
    /// </summary>
    public class CachedGoogleToken : InternalBase
    {
        /// <summary>
        /// The access token.
        /// </summary>
        private string _mtoken;

        private DateTime _mexpiry;

        public CachedGoogleToken(Configuration configuration, string userEmail, string scope, Direction direction) : base(configuration, AdminId)
        {
            // We use the email address to differentiate it per user
            Id = userEmail + scope + direction.ToString();
        }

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

        public override bool Save()
        {
            // Always saves with the true flag, whatever the base default is.
            return Save(true);
        }
    }
}
