using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.Google
{
    /// <summary>
    /// Factory for creating GoogleAdminService services
    /// </summary>
    public static class GoogleAdminServiceFactory
    {
        /// <summary>
        /// The logger is not used by any method shown in this file.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("GoogleAdminServiceFactory");

        /// <summary>
        /// Creates a Google Admin Service for the user
        /// </summary>
        public static GoogleAdminService GetAdminService(Configuration configuration, string domain, string userEmail, bool export)
        {
            // Arguments are checked here so that a bad call fails before any service or credential
            // work starts.
            ThrowIf.Argument.IsNull(configuration, "configuration");
            ThrowIf.Argument.IsEmpty(domain, "domain");
            ThrowIf.Argument.IsEmpty(userEmail, "userEmail");
            return new GoogleAdminService(configuration, domain, userEmail, export);
        }
    }
}
