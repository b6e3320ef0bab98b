/*
 * Wraps a GroupWise Application3 COM object that supports several logins at once. The object can
 * also be set up with trusted-application credentials, which allows logins without a password.
 * LoginTrusted retries a failing login with pauses between attempts. TestConnection uses
 * LoginTrusted against a given server address and port and then quits the application.
 */
using Interop.GroupwareTypeLibrary;
using NLog;
using System;
using System.Threading;

namespace MelveVia.Migrate.Migration.GroupWise
{
    public partial class GroupWiseTrustedConnection
    {
        private static Logger _logger = LogManager.GetLogger("GroupWiseTrustedConnection");

        public Application3 Application { get; private set; }

        public string TrustedAppName { get; }
        public string TrustedAppKey { get; }

        public GroupWiseTrustedConnection()
        {
            Application = new Application3Class();
            Application.MultiLoginAddressBookSupport = true;
        }

        public GroupWiseTrustedConnection(string trustedAppName, string trustedAppKey)
        {
            TrustedAppName = trustedAppName;
            TrustedAppKey = trustedAppKey;

            Application = new Application3Class();
            Application.MultiLoginAddressBookSupport = true;
            // The credentials are registered before any MultiLogin call is made on this
            // application.
            Application.SetTrustedApplicationCredentials(TrustedAppName, TrustedAppKey);
        }

        public void Dispose()
        {
            // Only drops the reference; the application is not quit here.
            Application = null;
        }

        public Account8 Login(string userName, string password, string commandLine)
        {
            return (Account8)Application.MultiLogin(userName, commandLine, password, LoginConstants.aeNone, null);
        }

        /// <summary>
        /// Used when logging in in trusted thread mode
        /// </summary>
        public Account8 LoginTrusted(string userName, string commandLine)
        {
            return LoginTrusted(userName, commandLine, 0);
        }

        /// <summary>
        /// Retries by recursion with a 1.5-second pause between attempts. retryCount runs from 0 to
        /// 15, giving 16 attempts and about 22.5 seconds of waiting before the last exception is
        /// rethrown. The HResult of each failure is kept in _loginError.
        /// </summary>
        private Account8 LoginTrusted(string userName, string commandLine, int retryCount)
        {
            try
            {
                return (Account8)Application.MultiLogin(userName, commandLine, null, LoginConstants.aeNone, null);
            }
            catch (Exception ex)
            {
                _loginError = ex.HResult;
                if (retryCount > 14)
                {
                    throw;
                }

                Thread.Sleep(1500);
                return LoginTrusted(userName, commandLine, retryCount + 1);
            }
        }

        public void TestConnection(string serverAddress, int serverPort, string userName, bool gw8)
        {
            // For example, server "server1" and port 1234 give "/ipa-server1 /ipp-1234".
            string commandLine = "/ipa-" + serverAddress + " /ipp-" + serverPort.ToString();

            try
            {
                LoginTrusted(userName, commandLine);
            }
            catch (Exception e)
            {
                if (gw8)
                {
                    int loginError = GetLoginError();
                    // The stored error code is formatted in hex, so 255 appears as FF.
                    throw new Exception($"{e.Message} Code: {loginError:X}");
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // Runs whether the login succeeded or failed.
                Application.Quit();
            }
        }
    }
}
