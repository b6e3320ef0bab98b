/*
 * Picks the Microsoft Graph and Exchange web services settings for one migration direction out of
 * a shared Configuration object, once at construction, and exposes them as properties. For each
 * setting the constructor reads the Export variant when the direction is Export and the unsuffixed
 * variant for any other direction. Admin user name and domain are checked right after they are
 * read, so a missing value fails construction before the remaining settings are copied. The
 * delegated client id comes from a single setting for both directions and is the only value that
 * can be replaced later, through its setter.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    /// <summary>
    /// Graph configuration
    /// </summary>
    public class GraphConfigurationResolver : IGraphConfigurationResolver
    {
        #region Instance variables

        /// <summary>
        /// Not readonly because the ClientIdDelegated setter can overwrite it after construction;
        /// every other field is fixed once the constructor finishes.
        /// </summary>
        private string clientIdDelegated;
        private readonly string clientSecret;
        private readonly int microsoftGraphRetryCount;
        private readonly bool isModernAuthentication;
        private readonly Configuration configuration;
        private readonly string adminUserName;
        private readonly Direction direction;
        private readonly ExchangeWSAuthenticationMethod authenticationMethod;
        private readonly string domainName;
        private readonly string certificatePassword;
        private readonly string certificatePath;
        private readonly string clientId;
        private readonly int microsoftGraphTimeout;
        private readonly int microsoftGraphPageSize;
        private readonly AzureEnvironment azureEnvironment;
        #endregion

        /// <summary>
        /// Gets the GraphConfigurationResolver
        /// </summary>
        public GraphConfigurationResolver(Configuration configuration, Direction direction)
        {
            // Runs before any member of configuration is read, so a null argument fails here with
            // the parameter name rather than with a null dereference further down.
            ThrowIf.Argument.IsNull(configuration, "configuration");

            this.configuration = configuration;
            // Export takes the Export-suffixed setting; Import, or any other Direction value,
            // takes the unsuffixed one, and the same rule applies to each ternary below.
            this.authenticationMethod = direction == Direction.Export ? this.configuration.ExchangeWsAuthenticationMethodExport : this.configuration.ExchangeWsAuthenticationMethod;

            this.direction = direction;
            // Evaluated once and cached, so later changes to the configuration are not seen
            // through IsModernAuthentication.
            this.isModernAuthentication = direction == Direction.Export ? configuration.IsModernAuthenticationExport() : configuration.IsModernAuthenticationImport();
            this.azureEnvironment = direction == Direction.Export ? configuration.AzureEnvironmentExport : configuration.AzureEnvironment;
            this.adminUserName = direction == Direction.Export ? configuration.ExchangeWsAdminNameExport : configuration.ExchangeWsAdminName;           
            // The check reads the AdminUserName property, which returns the field assigned on the
            // line above, so the assignment must stay before the check.
            ThrowIf.Argument.IsEmpty(this.AdminUserName, "AdminUserName");

            this.domainName = direction == Direction.Export ? configuration.ExchangeWsDomainNameExport : configuration.ExchangeWsDomainName;
            // Same order rule as the admin name: the Domain property reads the field set just
            // above.
            ThrowIf.Argument.IsEmpty(this.Domain, "Domain");

            // Unlike admin name and domain, the client id, certificate and secret values are not
            // checked for emptiness here.
            this.clientId = direction == Direction.Export ? configuration.MicrosoftGraphClientIdExport : configuration.MicrosoftGraphClientId;

            // Read from a single setting with no Export variant, so both directions get the same
            // delegated client id.
            this.clientIdDelegated = configuration.MicrosoftGraphClientIdDelegated;

            this.certificatePath = direction == Direction.Export ? configuration.MicrosoftGraphPfxCertificatePathExport : configuration.MicrosoftGraphPfxCertificatePath;

            this.certificatePassword = direction == Direction.Export ? configuration.MicrosoftGraphPfxCertificatePasswordExport : configuration.MicrosoftGraphPfxCertificatePassword;

            this.clientSecret = direction == Direction.Export ? configuration.MicrosoftGraphClientSecretExport : configuration.MicrosoftGraphClientSecret;
            // Timeout, page size and retry count are copied as configured with no range check, so
            // a page size of 0 reaches callers unchanged.
            this.microsoftGraphTimeout = direction == Direction.Export ? configuration.MicrosoftGraphTimeoutExport : configuration.MicrosoftGraphTimeout;
            this.microsoftGraphPageSize = direction == Direction.Export ? configuration.MicrosoftGraphPageSizeExport : configuration.MicrosoftGraphPageSize;
            this.microsoftGraphRetryCount = direction == Direction.Export ? configuration.MicrosoftGraphRetryCountExport : configuration.MicrosoftGraphRetryCount;
        }

        /// <summary>
        /// Gets or sets the MicrosoftGraphClientIdDelegated.
        /// </summary>
        public string ClientIdDelegated
        {
            get
            {
                return this.clientIdDelegated;
            }
            set
            {
                this.clientIdDelegated = value;
            }
        }
        /// <summary>
        /// Gets the MicrosoftGraphClientSecret.
        /// </summary>
        public string ClientSecretDelegated
        {
            // Returns the direction-selected client secret, the same field filled from
            // MicrosoftGraphClientSecret or its Export variant; there is no separate delegated
            // secret field.
            get
            {
                return this.clientSecret;
            }
        }
        /// <summary>
        /// Gets the MicrosoftGraphRetryCount.
        /// </summary>
        public int MicrosoftGraphRetryCount
        {
            get
            {
                return this.microsoftGraphRetryCount;
            }
        }
        /// <summary>
        /// Gets the IsModernAuthentication.
        /// </summary>
        public bool IsModernAuthentication
        {
            get
            {
                return this.isModernAuthentication;
            }
        }
        /// <summary>
        /// Gets the Configuration.
        /// </summary>
        public Configuration Configuration
        {
            // Exposes the whole configuration, so callers can still read settings for the other
            // direction.
            get
            {
                return this.configuration;
            }
        }

        /// <summary>
        /// Gets the AdminUserName for Exchange Online.
        /// </summary>
        public string AdminUserName
        {
            get
            {
                return this.adminUserName;
            }
        }

        /// <summary>
        /// Gets the Direction.
        /// </summary>
        public Direction Direction
        {
            get
            {
                return this.direction;
            }
        }

        /// <summary>
        /// Gets the AuthenticationMethod.
        /// </summary>
        public ExchangeWSAuthenticationMethod AuthenticationMethod
        {
            get
            {
                return this.authenticationMethod;
            }
        }

        /// <summary>
        /// GetsDomain name.
        /// </summary>
        public string Domain
        {
            get
            {
                return this.domainName;
            }
        }

        /// <summary>
        /// Gets the CertificatePassword.
        /// </summary>
        public string CertificatePassword
        {
            get
            {
                return this.certificatePassword;
            }
        }
        /// <summary>
        /// GetsCertificatePath.
        /// </summary>
        public string CertificatePath
        {
            get
            {
                return this.certificatePath;
            }
        }

        /// <summary>
        /// GetsClientId
        /// </summary>
        public string ClientId
        {
            get
            {
                return this.clientId;
            }
        }

        /// <summary>
        /// Gets the MicrosoftGraphTimeout.
        /// </summary>
        public int MicrosoftGraphTimeout
        {
            get
            {
                return this.microsoftGraphTimeout;
            }
        }

        /// <summary>
        /// Gets the MicrosoftGraphPageSize.
        /// </summary>
        public int MicrosoftGraphPageSize
        {
            get
            {
                return this.microsoftGraphPageSize;
            }
        }

        /// <summary>
        /// Gets the AzureEnvironment.
        /// </summary>
        public AzureEnvironment AzureEnvironment
        {
            get
            {
                return this.azureEnvironment;
            }
        }
    }
}
