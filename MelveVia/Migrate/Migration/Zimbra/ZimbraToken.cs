/*
 * Holds the admin and delegated Zimbra authentication tokens for one configuration and an optional
 * delegate user, obtaining them through a ZimbraSoap instance it creates with itself as owner.
 * Construction logs in at once: the admin token always, the delegated token only when a delegate
 * user is given. A failed login therefore surfaces as an exception from the constructor. Each
 * token has its own lock, so readers wait while that token refreshes, but admin and delegate
 * refreshes never block each other.
 */
using System;
using System.Runtime.CompilerServices;

using NLog;

namespace MelveVia.Migrate.Migration.Zimbra
{
    using MelveVia.Migrate.Migration.Core;

    public class ZimbraToken
    {
        private readonly Configuration _configuration;
        private readonly string _soapUrl;
        private readonly ZimbraSoap _zimbraSoap;
        private string _adminToken;
        private string _delegatedToken;
        private readonly string _delegate;
        private readonly object _adminTokenLock = new object();
        private readonly object _delegatedTokenLock = new object();

        private static readonly Logger _logger = LogManager.GetLogger("Zimbra");

        public ZimbraToken(Configuration configuration, string delegateUser = null)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _delegate = delegateUser;
            _soapUrl = ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress);
            // Must be assigned before the refresh calls below, which use it; _delegate is already
            // set, so ZimbraSoap can read it through GetDelegateUser.
            _zimbraSoap = new ZimbraSoap(this, configuration);

            this.RefreshAuthToken();
            if (!string.IsNullOrEmpty(delegateUser))
            {
                this.RefreshDelegateAuthToken();
            }
        }

        #region ZimbraToken

        internal string GetDelegateUser()
        {
            return _delegate;
        }

        internal string GetAuthToken()
        {
            lock (_adminTokenLock)
            {
                return _adminToken;
            }
        }

        internal string GetDelegateAuthToken()
        {
            lock (_delegatedTokenLock)
            {
                return _delegatedToken;
            }
        }

        internal string GetEmptyToken()
        {
            return string.Empty;
        }

        internal void RefreshAuthToken()
        {
            lock (_adminTokenLock)
            {
                _adminToken = _zimbraSoap.LoginAdmin(_soapUrl, _configuration.ZimbraAdminName, _configuration.ZimbraAdminPassword);
            }
        }

        internal void RefreshDelegateAuthToken()
        {
            // With no delegate user, the delegated token keeps its previous value (null if never
            // set), and only a warning is logged.
            if (string.IsNullOrEmpty(GetDelegateUser()))
            {
                _logger.Warn("No account specified for the delegated token.");
                return;
            }

            lock (_delegatedTokenLock)
            {
                _delegatedToken = _zimbraSoap.LoginDelegate(_soapUrl, GetDelegateUser());
            }
        }
        #endregion
    }
}
