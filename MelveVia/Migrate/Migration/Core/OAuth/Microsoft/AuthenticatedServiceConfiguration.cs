/*
 * Gathers the Exchange and Graph authentication settings for one side of a migration from a single
 * Configuration. The constructor's isExport flag chooses which set of configuration keys is
 * copied, and both loaders fill the same seven properties. ExchangeUri is never set by either
 * loader and must be assigned separately; ExchangeDomain is derived from it on each read.
 */
namespace MelveVia.Migrate.Migration.Core.OAuth.Microsoft
{
    using System;

    public class AuthenticatedServiceConfiguration
    {
        private Configuration _configuration;

        private bool _useModernAuthentication;

        private string _appId;

        private string _certificatePath;

        private string _certificatePassword;

        private Uri _exchangeUri;

        private string _domain;

        private string _adminEmail;

        private bool _anchorMailbox;

        /// <summary>
        /// Leaves every setting at its default (false or null) so that the properties can be filled
        /// by hand.
        /// </summary>
        public AuthenticatedServiceConfiguration()
        {

        }

        public AuthenticatedServiceConfiguration(Configuration configuration, bool isExport)
        {
            this.Configuration = configuration;

            // Export settings come from the configuration keys ending in Export, and import
            // settings come from the unsuffixed keys.
            if(isExport)
            {
                LoadExport(configuration);
            }
            else
            {
                LoadImport(configuration);
            }
        }

        public Configuration Configuration { get => _configuration; set => _configuration = value; }

        public bool UseModernAuthentication { get => _useModernAuthentication; set => _useModernAuthentication = value; }

        public string AppId { get => _appId; set => _appId = value; }

        public string CertificatePath { get => _certificatePath; set => _certificatePath = value; }

        public string CertificatePassword { get => _certificatePassword; set => _certificatePassword = value; }

        public System.Uri ExchangeUri { get => _exchangeUri; set => _exchangeUri = value; }

        public string ExchangeDomain => ExchangeUri != null ? ExchangeUri.Scheme + "://" + ExchangeUri.Host : null ;

        public string Domain { get => _domain; set => _domain = value; }

        public string AdminEmail { get => _adminEmail; set => _adminEmail = value; }

        public bool AnchorMailbox { get => _anchorMailbox; set => _anchorMailbox = value; }

        private void LoadImport(Configuration configuration)
        {
            // True only when the import method is exactly Modern; any other value turns modern
            // authentication off.
            UseModernAuthentication = configuration.ExchangeWsAuthenticationMethod == ExchangeWSAuthenticationMethod.Modern;
            AppId = configuration.MicrosoftGraphClientId;
            CertificatePath = configuration.MicrosoftGraphPfxCertificatePath;
            CertificatePassword = configuration.MicrosoftGraphPfxCertificatePassword;
            Domain = configuration.ExchangeWsDomainName;
            AdminEmail = configuration.ExchangeWsAdminName;
            AnchorMailbox = configuration.ExchangeWsAnchorMailbox;
        }

        private void LoadExport(Configuration configuration)
        {
            // The same rule applied to the export-side method.
            UseModernAuthentication = configuration.ExchangeWsAuthenticationMethodExport == ExchangeWSAuthenticationMethod.Modern;
            AppId = configuration.MicrosoftGraphClientIdExport;
            CertificatePath = configuration.MicrosoftGraphPfxCertificatePathExport;
            CertificatePassword = configuration.MicrosoftGraphPfxCertificatePasswordExport;
            Domain = configuration.ExchangeWsDomainNameExport;
            AdminEmail = configuration.ExchangeWsAdminNameExport;
            AnchorMailbox = configuration.ExchangeWsAnchorMailboxExport;
        }
    }
}
