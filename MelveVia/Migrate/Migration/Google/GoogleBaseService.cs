/*
 * Builds Google API client initializers whose HTTP credential is a service-account credential set
 * up for the migration direction and platform. GetInitializer calls GetFlow, which looks up a
 * stored OAuth2 token, fills ServiceAccountCredentialArguments, picks the authentication platform
 * through SetCredentialParamsAuthenticationPlatform, and seeds the credential with the stored
 * token when one exists. Subclasses pass their configuration to ServiceBase through the
 * constructor.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Cache;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Google.Auth;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Http;
using Google.Apis.Services;
using Google.GData.Client;

namespace MelveVia.Migrate.Migration.Google
{
    /// <summary>
    /// Base class for Google services
    /// </summary>
    public class GoogleBaseService : ServiceBase
    {
        public GoogleBaseService(Configuration configuration)
            : base(configuration)
        {
        }

        #region Static functions

        /// <summary>
        /// Creates a BaseClientService.Initializer using the given values
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="serviceEmail"></param>
        /// <param name="userEmail"></param>
        /// <param name="certificatePath"></param>
        /// <param name="scopes"></param>
        /// <param name="accessAsUser">true if accessing as user(used with oauth2), false if access as service</param>
        /// <returns></returns>
        protected static BaseClientService.Initializer GetInitializer(Configuration configuration, string serviceEmail, string userEmail, string certificatePath, string scopes, bool isExport, bool accessAsUser = true, Core.MaaS.AdminPermissionType adminPermission = Core.MaaS.AdminPermissionType.Undefined)
        {
            // The credential is cast to IConfigurableHttpClientInitializer so it can authorise
            // each request; exponential back-off applies only to exceptions, and gzip is off.
            var initializer = new BaseClientService.Initializer
            {
                HttpClientInitializer = (IConfigurableHttpClientInitializer)GetFlow(configuration, serviceEmail, userEmail, certificatePath, scopes, isExport, accessAsUser, adminPermission),
                ApplicationName = VersionHelper.GetUserAgent(),
                DefaultExponentialBackOffPolicy = ExponentialBackOffPolicy.Exception
                ,
                GZipEnabled = false
            };
            return initializer;
        }

        /// <summary>
        /// Returns the credential typed as IGoogleHttpHandler; GetInitializer relies on it also
        /// implementing IConfigurableHttpClientInitializer.
        /// </summary>
        private static IGoogleHttpHandler GetFlow(Configuration configuration, string serviceEmail, string userEmail, string certificatePath, string scopes, bool isExport, bool accessAsUser, Core.MaaS.AdminPermissionType maasAdminPermission)
        {
            // Export maps to Direction.Out and import to Direction.In; the same direction keys
            // both the stored-token lookup and the helper whose OAuth2TokenIssued receives newly
            // issued tokens.
            var direction = isExport ? Direction.Out : Direction.In;
            var oauth2Token = GoogleTokenHelper.GetToken(configuration, userEmail, scopes, direction);

            var tokenHelper = new GoogleTokenHelper(configuration: configuration, direction: direction);
            // scopes is split on single spaces, so "scopeA scopeB" gives two entries, while a
            // double space would add an empty one.
            var credentialParams = new ServiceAccountCredentialArguments(configuration: configuration, certificatePath: certificatePath, isExport: isExport)
            {
                ServiceAccountEmail = serviceEmail,
                Notifier = tokenHelper.OAuth2TokenIssued,
                Scopes = scopes.Split(' '),
                MaasSettings = configuration.MaasSettings,
                GoogleTokenHelper = tokenHelper,
                AdminPermissionType = maasAdminPermission
            };

            // UserId is set to userEmail only when accessAsUser is true; otherwise it stays unset.
            if (accessAsUser)
            {
                credentialParams.UserId = userEmail;
            }

            SetCredentialParamsAuthenticationPlatform(configuration, isExport, credentialParams);

            var credential = new ServiceAccountCredential2(credentialParams);

            // A stored token is copied onto the credential: a new GDataTokenResponse is set if the
            // credential has none, otherwise the existing response's expiry and access token are
            // overwritten in place.
            if (oauth2Token != null)
            {
                var tokenResponse = credential.GetToken();
                if (tokenResponse == null)
                {
                    credential.SetToken(new GDataTokenResponse { Expiry = oauth2Token.Expiry, AccessToken = oauth2Token.Token });
                }
                else
                {
                    tokenResponse.Expiry = oauth2Token.Expiry;
                    tokenResponse.AccessToken = oauth2Token.Token;
                }
            }

            return credential;
        }

        private static void SetCredentialParamsAuthenticationPlatform(Configuration configuration, bool isExport,
            ServiceAccountCredentialArguments credentialParams)
        {
            // Checks run in order and the first match wins; Vault export has its own type, while
            // Cloud Storage export, Gmail backup and Gmail-to-Exchange all share
            // GoogleCloudStorageExport, and on import only Cloud Storage import gets a special
            // type.
            if (isExport && PlatformHelper.IsGoogleVaultExport(configuration.MigrationPlatform))
            {
                credentialParams.AuthenticationPlatformType = AuthenticationPlatformType.GoogleVaultExport;
                return;
            }

            if (isExport && configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorageExport)
            {
                credentialParams.AuthenticationPlatformType = AuthenticationPlatformType.GoogleCloudStorageExport;
                return;
            }

            if (isExport && configuration.MigrationPlatform == MigrationPlatformExport.GoogleGmailBackup)
            {
                credentialParams.AuthenticationPlatformType = AuthenticationPlatformType.GoogleCloudStorageExport;
                return;
            }

            if (isExport && configuration.MigrationPlatform == MigrationPlatformExport.GoogleGmailToExchange)
            {
                credentialParams.AuthenticationPlatformType = AuthenticationPlatformType.GoogleCloudStorageExport;
                return;
            }

            if (!isExport && configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorageImport)
            {
                credentialParams.AuthenticationPlatformType = AuthenticationPlatformType.GoogleCloudStorageImport;
                return;
            }

            // Default set to be Export or Import platform
            credentialParams.AuthenticationPlatformType = isExport
                ? AuthenticationPlatformType.GoogleExport
                : AuthenticationPlatformType.GoogleImport;
        }
        #endregion Static functions
    }
}
