/*
 * Extends BasicUser with the Zimbra mailbox server, the user type and the locale, kept in plain
 * backing fields with no validation.
 */
namespace MelveVia.Migrate.Migration.Zimbra
{
    using MelveVia.Migrate.Migration.Core;

    // Zimbra User class.
    public class ZimbraUser : BasicUser
    {
        /// <summary>
        /// When ZimbraDirectMailboxConnection is set, the exporter builds the REST endpoint from
        /// this host instead of ZimbraServerAddress.
        /// </summary>
        private string server;
        private UserType userType;
        private string locale;

        public ZimbraUser()
        {
        }

        /// <summary>
        /// Implementation of the server
        /// </summary>
        public string Server
        {
            get
            {
                return this.server;
            }

            set
            {
                this.server = value;
            }
        }

        /// <summary>
        /// Implementation of the zmObjectType
        /// </summary>
        public UserType ObjectType
        {
            get
            {
                return this.userType;
            }

            set
            {
                this.userType = value;
            }
        }

        /// <summary>
        /// Implementation of the zim_pref_locale
        /// </summary>
        public string Locale
        {
            get
            {
                return this.locale;
            }

            set
            {
                this.locale = value;
            }
        }
    }
}
