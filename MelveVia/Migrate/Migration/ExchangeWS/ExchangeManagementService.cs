/*
 * Wraps one IPowerShellExecuter bound to an Exchange server domain and forwards Azure AD
 * application work to it: creating applications, including delegated ones, removing them, and
 * producing parameters for the matching creation scripts. The executer either comes from a factory
 * that builds it for the domain, or is handed in ready-made by the caller. Either way this object
 * owns it and releases it in Dispose. Both constructors mark the session as initialised once the
 * executer is stored.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.PowerShell;
using NLog;
using MelveVia.Migrate.Migration.ExchangeWS.Credentials;
using ObbeNo.Localization;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    /// <summary>
    /// Provides an API to the Exchange Management Shell
    /// </summary>
    public class ExchangeManagementService : IDisposable
    {
        private static readonly Logger logger = LogManager.GetLogger(Languages.Instance[1396]);

        private readonly IPowerShellExecuter m_powerShellExecuter;
        private readonly string m_exchangeServerDomain;

        /// <summary>
        /// Initializes a new instance of the ExchangeManagementService class.
        /// </summary>
        /// <param name="domain">Exchange server domain</param>
        /// <param name="powerShellExecuterFactory">Powershell factory</param>
        public ExchangeManagementService(string domain, IPowerShellExecuterFactory powerShellExecuterFactory)
        {
            // The factory is checked before the domain, so when both are null the factory's
            // exception is the one thrown.
            if (powerShellExecuterFactory == null)
            {
                throw new ArgumentNullException(Languages.Instance[1394]);
            }

            // Checking the domain here, before the factory runs, keeps BuildPowerShellExecuter
            // from ever receiving a null domain.
            m_exchangeServerDomain = domain ?? throw new ArgumentNullException(Languages.Instance[1395]);

            // The executer built here belongs to this instance and is disposed along with it.
            m_powerShellExecuter = powerShellExecuterFactory.BuildPowerShellExecuter(domain);

            // Set without contacting the server; the setter is public, so callers may clear it
            // later.
            SessionInitialised = true;
        }

        /// <summary>
        /// Initializes a new instance of the ExchangeManagementService class.
        /// </summary>
        /// <param name="domain">Exchange server domain</param>
        /// <param name="powerShellExecuter">Powershell executer</param>
        public ExchangeManagementService(string domain, IPowerShellExecuter powerShellExecuter)
        {
            m_exchangeServerDomain = domain ?? throw new ArgumentNullException(Languages.Instance[1397]);

            // A caller-supplied executer is also disposed by this class's Dispose, so the caller
            // hands over ownership of it.
            m_powerShellExecuter = powerShellExecuter ?? throw new ArgumentNullException(Languages.Instance[1398]);

            SessionInitialised = true;
        }

        /// <summary>
        /// True if a session is open and can be used
        /// </summary>
        public bool SessionInitialised { get; set; }

        /// <summary>
        /// Clean up any references to the PowerShell remoting
        /// </summary>
        public void Dispose()
        {
            // Disposes whichever executer the constructor stored, whether it came from the factory
            // or from the caller.
            m_powerShellExecuter.Dispose();
        }

        /// <summary>
        /// This and each other public method below is a straight pass-through to the executer;
        /// optional folder and app name arguments travel unchanged, nulls included.
        /// </summary>
        public AzureAppResult CreateAzureAdApplication(Configuration configuration, bool isExport, string graphToken, string certificateFolder = null, string appName = null)
        {
            return m_powerShellExecuter.CreateAzureAdApplication(configuration, isExport, graphToken, certificateFolder, appName);
        }

        public AzureAppResultDelegated CreateAzureAdApplicationDelegated(Configuration configuration, string graphToken, bool isExport, string redirectUris, string appName = null)
        {
            return m_powerShellExecuter.CreateAzureAdApplicationDelegated(configuration, graphToken, isExport, redirectUris, appName);
        }

        public AzureAppResult RemoveAzureAdApplication(string appId, string appIdDelete, string tenantId, string clientSecret)
        {
            return m_powerShellExecuter.RemoveAzureAdApplication(appId, appIdDelete, tenantId, clientSecret);
        }

        public CreateAzureApplicationScriptParams GenerateCreateAzureApplicationScriptParams(bool isExport, Configuration configuration, string certificateFolder = null, string appName = null)
        {
            return m_powerShellExecuter.GenerateCreateAzureApplicationScriptParams(isExport, configuration, certificateFolder, appName);
        }

        public CreateAzureApplicationScriptForConnectionParams GenerateCreateAzureApplicationScriptForConnectionParams(Guid customerId, bool isSource, AzureEnvironment azureEnvironment, string domain, string certificateFolder = null, string appName = null)
        {
            return m_powerShellExecuter.GenerateCreateAzureApplicationScriptForConnectionParams(customerId, isSource, azureEnvironment,domain, certificateFolder, appName);
        }

        private async Task<string> GetTenantId(string domainName)
        {
            var tokenEndpoint = await new OAuthTokenGenerator().GetTokenEndpoint(domainName);
            // Uri.Segments starts with "/", so index 1 is the first path element. For a path
            // /abc/oauth2/token the segments are "/", "abc/", "oauth2/", "token", and "abc/" is
            // returned. A bare "/" path gives one segment, so an empty string comes back.
            return tokenEndpoint.Segments.Length > 1 ? tokenEndpoint.Segments[1] : string.Empty;
        }

        public CreateAzureApplicationDelegatedScriptParams GenerateCreateAzureApplicationDelegatedScriptParams(bool isExport, Configuration configuration, string redirectUris, string appName = null)
        {
            return m_powerShellExecuter.GenerateCreateAzureApplicationDelegatedScriptParams(isExport, configuration, redirectUris, appName);
        }

    }
}
