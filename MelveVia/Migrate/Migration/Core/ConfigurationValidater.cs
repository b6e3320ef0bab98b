/*
 * Checks a migration Configuration for required settings that are null or empty and reports each
 * one it finds. One static method first runs a single source-platform branch, picked by an
 * if/else-if chain on the export platform. It then runs separate checks for the destination
 * (import) platform and finally checks the application name. Each failed check appends a
 * ConfigurationError, tagged as source, destination or general settings, to a list the caller
 * supplies, and clears a shared boolean result. The caller gets a pass/fail flag and every problem
 * found in one call. No check returns early, so all failing fields are reported together.
 */
using System.Collections.Generic;
using System.Linq;


namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Holds no state. The only behaviour is the static check below, so callers do not need an
    /// instance.
    /// </summary>
    public class ConfigurationValidater
    {
        /// <summary>
        /// Empty constructor. An instance is never needed, because CheckRequiredConfigValues is
        /// static.
        /// </summary>
        public ConfigurationValidater()
        {
        }

        /// <summary>
        /// Returns true only when no check added an error, and false otherwise. runningTest adds
        /// test-user requirements for some platforms: GroupWise user name, Scalix, Zimbra, Google
        /// export and Gmail/Vault import. Errors are appended to missingValues, which must already
        /// be a list; entries already in it are kept, and the Azure text-match checks below also
        /// see them. Example: a Zimbra source with an empty server address and admin password and
        /// runningTest false adds two SourcePlatform errors and returns false. A null configuration
        /// or list throws NullReferenceException at its first use.
        /// </summary>
        public static bool CheckRequiredConfigValues(Configuration configuration, bool runningTest, ref List<ConfigurationError> missingValues)
        {
            // Starts as passing. Every branch below only sets it to false and never back to true,
            // so a single failure anywhere makes the whole call fail.
            bool result = true;

            // All four GroupWise versions and the system address book export share this branch.
            // Because the rest of the source checks form one else-if chain, exactly one source
            // branch runs at most. An export platform that matches none of the conditions gets no
            // source checks at all.
            if (configuration.MigrationPlatform == MigrationPlatformExport.GroupWise70 || configuration.MigrationPlatform == MigrationPlatformExport.GroupWise65 || configuration.MigrationPlatform == MigrationPlatformExport.GroupWise80 || configuration.MigrationPlatform == MigrationPlatformExport.GroupWise2014 || configuration.MigrationPlatform == MigrationPlatformExport.GroupWiseSystemAddressBook)
            {
                // string.IsNullOrEmpty treats both null and "" as missing. A value made only of
                // spaces passes this check and every similar check in the method.
                if (string.IsNullOrEmpty(configuration.GroupWiseServerAddress))
                {
                    // Each error carries a readable message and the settings section it belongs
                    // to, so a caller can group errors or point at the failing part. All source
                    // branches use SourcePlatform.
                    missingValues.Add(new ConfigurationError() { Message = "GroupWise server address is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                // GroupWise 2014 needs a password instead of a domain. The older versions and the
                // address book export need a domain source instead, and their password is not
                // checked here.
                if (configuration.MigrationPlatform != MigrationPlatformExport.GroupWise2014)
                {
                    // The domain is only required when users are not read from the system address
                    // book and neither a domain name nor an admin domain path is given. Either one
                    // of the two is enough. Example: domain empty, path set, address-book flag
                    // false gives no error; both empty with the flag false gives one error.
                    if (!configuration.GroupWiseUsersFromSystemAddressBook && string.IsNullOrEmpty(configuration.GroupWiseDomain) && string.IsNullOrEmpty(configuration.GroupwiseAdminDomainPath))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "GroupWise domain is missing", Section = ConfigurationErrorSection.SourcePlatform });
                        result = false;
                    }
                }
                else
                {
                    // Reached only for GroupWise 2014, the one GroupWise variant whose password
                    // this method checks.
                    if (string.IsNullOrEmpty(configuration.GroupwisePassword))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "GroupWise password is missing", Section = ConfigurationErrorSection.SourcePlatform });
                        result = false;
                    }
                }
                // The trusted application key and name are required for every GroupWise variant,
                // 2014 included, whatever the runningTest setting.
                if (string.IsNullOrEmpty(configuration.GroupWiseTrustedAppKey))
                {
                    missingValues.Add(new ConfigurationError() { Message = "GroupWise trusted application key is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.GroupWiseTrustedAppName))
                {
                    missingValues.Add(new ConfigurationError() { Message = "GroupWise trusted application name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                // The user name becomes required when running a test or when users come from the
                // system address book; otherwise an empty name is accepted. Example: name empty,
                // runningTest false, address-book flag true adds an error. Name empty with both
                // false adds nothing.
                if (string.IsNullOrEmpty(configuration.GroupwiseUserName) && (runningTest || configuration.GroupWiseUsersFromSystemAddressBook))
                {
                    missingValues.Add(new ConfigurationError() { Message = "GroupWise user name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
            }
            else if (configuration.IsExchangeWsExport())
            {
                // This Exchange export branch is chosen through IsExchangeWsExport rather than a
                // direct platform comparison. The administrator user name is required for every
                // authentication method.
                if (string.IsNullOrEmpty(configuration.ExchangeWsAdminNameExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Exchange administrator user name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }

                // With Modern authentication the administrator password may be empty. Every other
                // authentication method requires it.
                var authModern = configuration.ExchangeWsAuthenticationMethodExport == ExchangeWSAuthenticationMethod.Modern;

                if (string.IsNullOrEmpty(configuration.ExchangeWsAdminPasswordExport) && !authModern)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Exchange administrator password is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                // The auto discovery URL and the domain name stay required even when Modern
                // authentication lets the password be empty.
                if (string.IsNullOrEmpty(configuration.ExchangeWsAutoDiscoveryUrlExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Exchange auto discovery URL is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.ExchangeWsDomainNameExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Exchange domain name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                // Unlike the Scalix, Zimbra and Google test names, the Exchange test user name is
                // required whether or not runningTest is set.
                if (string.IsNullOrEmpty(configuration.ExchangeWsTestUserNameExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Exchange test user name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.LotusNotes)
            {
                // When Notes archives are being migrated, none of the server, ID or credential
                // settings below are checked, so Archive mode leaves this branch with no errors.
                if (configuration.NotesArchiveMigration != ArchiveMigration.Archive)
                {
                    if (string.IsNullOrEmpty(configuration.NotesServerAddress))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "Lotus Notes server address is missing", Section = ConfigurationErrorSection.SourcePlatform });
                        result = false;
                    }
                    // Example: server address set, ID path empty, both Windows service fields
                    // empty, not in archive mode: three errors are added here, and the method will
                    // return false.
                    if (string.IsNullOrEmpty(configuration.NotesIdPath))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "Lotus Notes administrator ID path is missing", Section = ConfigurationErrorSection.SourcePlatform });
                        result = false;
                    }
                    if (string.IsNullOrEmpty(configuration.NotesAdminUsername))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "Lotus Notes administrator detail is missing", Section = ConfigurationErrorSection.SourcePlatform });
                        result = false;
                    }
                    if (string.IsNullOrEmpty(configuration.NotesAdminPassword))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "Lotus Notes administrator password is missing", Section = ConfigurationErrorSection.SourcePlatform });
                        result = false;
                    }
                    // The Windows service user name and password are checked separately, so a
                    // missing pair produces two entries.
                    if (string.IsNullOrEmpty(configuration.NotesWindowsUserName))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "Lotus Notes Windows service user name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                        result = false;
                    }
                    if (string.IsNullOrEmpty(configuration.NotesWindowsPassword))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "Lotus Notes Windows service password is missing", Section = ConfigurationErrorSection.SourcePlatform });
                        result = false;
                    }
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.Imap)
            {
                // The server address is required whatever authentication mode is chosen.
                if (string.IsNullOrEmpty(configuration.ImapServerAddress))
                {
                    missingValues.Add(new ConfigurationError() { Message = "IMAP server address is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                // Plain and ProxyAuth both use one administrator account, so its name and password
                // are required. UserCredentials needs a test user and password instead. Any other
                // authentication value adds no credential errors, only the possible server address
                // error above.
                if (configuration.ImapAuthentication == ImapAuthentication.Plain || configuration.ImapAuthentication == ImapAuthentication.ProxyAuth)
                {
                    if (string.IsNullOrEmpty(configuration.ImapAdminName))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "IMAP administrator user name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                        result = false;
                    }
                    if (string.IsNullOrEmpty(configuration.ImapAdminPassword))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "IMAP administrator password is missing", Section = ConfigurationErrorSection.SourcePlatform });
                        result = false;
                    }
                }
                else if (configuration.ImapAuthentication == ImapAuthentication.UserCredentials)
                {
                    if (string.IsNullOrEmpty(configuration.ImapTestName))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "IMAP Test User is missing", Section = ConfigurationErrorSection.SourcePlatform });
                        result = false;
                    }
                    if (string.IsNullOrEmpty(configuration.ImapTestPassword))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "IMAP Test Password is missing", Section = ConfigurationErrorSection.SourcePlatform });
                        result = false;
                    }
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.Scalix)
            {
                if (string.IsNullOrEmpty(configuration.ScalixServerAddress))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Scalix server address is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.ScalixServerNames))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Scalix server names is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                // The Scalix server address, server names, admin password and admin user name are
                // required in every run.
                if (string.IsNullOrEmpty(configuration.ScalixPassword))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Scalix administrator password is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.ScalixUsername))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Scalix administrator user name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                // The non-short-circuit & gives the same result as && here because both sides are
                // plain booleans. The end-user test name is only required when runningTest is
                // true.
                if (string.IsNullOrEmpty(configuration.ScalixTestUsername) & runningTest)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Scalix end-user test name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.Zimbra)
            {
                if (string.IsNullOrEmpty(configuration.ZimbraServerAddress))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Zimbra server address is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                // Same pattern as Scalix: the test name is only demanded during a test run, while
                // the server address and admin name and password are always required.
                if (string.IsNullOrEmpty(configuration.ZimbraTestUserName) & runningTest)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Zimbra end-user test name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.ZimbraAdminName))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Zimbra administrator user name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.ZimbraAdminPassword))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Zimbra administrator password is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration || configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
            {
                // Google Apps migration and Google Vault export share these checks. The admin name
                // and domain are always required, and the test name only when runningTest is true.
                if (string.IsNullOrEmpty(configuration.GoogleExportAdminName))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google service account administrator name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.GoogleExportDomain))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google domain is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.GoogleExportTestName) & runningTest)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google test user name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }

                // The key material required follows the export authentication method. Certificate
                // needs a service account email and a certificate path; JSON needs only the JSON
                // file path. Any other method requires none of the three.
                if (string.IsNullOrEmpty(configuration.ExportGoogleServiceAccountEmail) && configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.Certificate)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google service account email is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.ExportGoogleCertificatePath) && configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.Certificate)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google service account certificate path is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                // JSON authentication replaces both certificate fields with this single path, so a
                // JSON setup with an empty service account email still passes.
                if (string.IsNullOrEmpty(configuration.ExportGoogleJsonPath) && configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.JSON)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google JSON file path is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.Dropbox)
            {
                // Both Dropbox settings are required in every run. The test user here does not
                // depend on runningTest.
                if (string.IsNullOrEmpty(configuration.DropboxTestUserNameExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Dropbox test user email address is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.DropboxAuthorisationCodeExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Dropbox authorisation code is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.Box)
            {
                // With JWT authentication, only the JWT configuration file is needed from the
                // credential settings. Without JWT, the client id, secret and authorisation code
                // are required instead. Example: JWT on, file empty, client id empty adds only the
                // JWT error.
                if (configuration.UseJWTAuthentication && string.IsNullOrEmpty(configuration.JWTConfigurationFile))
                {
                    missingValues.Add(new ConfigurationError() { Message = "JWT configuration filename is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (!configuration.UseJWTAuthentication && string.IsNullOrEmpty(configuration.BoxClientIdExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Box client Id is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (!configuration.UseJWTAuthentication && string.IsNullOrEmpty(configuration.BoxClientSecretExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Box client secret is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                // The admin email, redirect URI and test user are required for both JWT and
                // non-JWT Box setups.
                if (string.IsNullOrEmpty(configuration.BoxAdminEmailExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Box admin email address is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.BoxRedirectUriExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Box redirect Uri is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (!configuration.UseJWTAuthentication && string.IsNullOrEmpty(configuration.BoxAuthorisationCodeExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Box authorisation code is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.BoxTestUserNameExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Box test user email address is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
            }
            else if (configuration.IsSharePointOnPremise(true))
            {
                // Selected through the IsSharePointOnPremise(true) helper. The administrator name,
                // password and domain are all required and reported separately.
                if (string.IsNullOrEmpty(configuration.SharePointOnPremiseAdminNameExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "SharePoint administrator user name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.SharePointOnPremiseAdminPasswordExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "SharePoint administrator password is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.SharePointOnPremiseDomainNameExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "SharePoint domain is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.AzureStorage)
            {
                // The account name, key and container are the base Azure settings and are always
                // required for an Azure Storage source.
                if (string.IsNullOrEmpty(configuration.AzureStorageAccountNameExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Azure Storage account name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.AzureStorageAccountKeyExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Azure Storage account key is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.AzureStorageContainerNameExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Azure Storage container name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
                // The key URL, client id and client secret work as a group: setting any one of
                // them makes the other two required. Each of the three blocks below starts from a
                // different member of the group, so one missing field can be detected more than
                // once.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlExport))
                {
                    // These two Adds have no duplicate lookup, because this block runs first. The
                    // later blocks search for these exact messages before adding them again.
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientIdExport))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "Azure application client id is missing", Section = ConfigurationErrorSection.SourcePlatform });
                        result = false;
                    }
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientSecretExport))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "Azure application client secret is missing", Section = ConfigurationErrorSection.SourcePlatform });
                        result = false;
                    }
                }

                // Starting from the client id: if the key URL is missing, the key URL error is
                // added. If the secret is missing, the secret error is added unless the block
                // above already recorded it.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientIdExport))
                {
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlExport))
                    {
                        // The lookup matches only on message text, not on section, across the
                        // whole list. Changing a message string in one place without the others
                        // would break the duplicate suppression.
                        if (!missingValues.Any(o => o.Message.Equals("An encryption key URL is required when using Azure disk encryption")))
                        {
                            missingValues.Add(new ConfigurationError() { Message = "An encryption key URL is required when using Azure disk encryption", Section = ConfigurationErrorSection.SourcePlatform });
                            result = false;
                        }
                    }
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientSecretExport))
                    {
                        // Example: key URL set, client id set, secret empty. The first block
                        // already added the secret error, so this lookup finds it and the message
                        // appears once.
                        if (!missingValues.Any(i => i.Message.Equals("Azure application client secret is missing")))
                        {
                            missingValues.Add(new ConfigurationError() { Message = "Azure application client secret is missing", Section = ConfigurationErrorSection.SourcePlatform });
                            result = false;
                        }
                    }
                }

                // Mirror of the previous block, starting from the client secret. Example: only the
                // secret is set. The first two blocks add nothing because the key URL and client
                // id are empty, and this block adds both the key URL error and the client id
                // error.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientSecretExport))
                {
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlExport))
                    {
                        if (!missingValues.Any(o => o.Message.Equals("An encryption key URL is required when using Azure disk encryption")))
                        {
                            missingValues.Add(new ConfigurationError() { Message = "An encryption key URL is required when using Azure disk encryption", Section = ConfigurationErrorSection.SourcePlatform });
                            result = false;
                        }
                    }
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientIdExport))
                    {
                        if (!missingValues.Any(o => o.Message.Equals("Azure application client id is missing")))
                        {
                            missingValues.Add(new ConfigurationError() { Message = "Azure application client id is missing", Section = ConfigurationErrorSection.SourcePlatform });
                            result = false;
                        }
                    }
                }
                // Key-vault encryption and a local decryption key path exclude each other. Setting
                // both is reported as an error even though neither value is missing.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlExport) && !string.IsNullOrEmpty(configuration.AzureCloudStorageDecryptionKeyPathExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Local disk decryption key path should not be set when using Azure disk encryption", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorage)
            {
                // The domain, service account email and bucket name are required for a Google
                // Cloud Storage source whatever the authentication method.
                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageDomainNameExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google domain is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageServiceAccountEmailExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google service account email is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }

                // The key file required follows the export authentication method: Certificate
                // needs the private key path and JSON needs the JSON key path. Other methods need
                // neither.
                if (string.IsNullOrEmpty(configuration.GoogleCloudStoragePrivateKeyPathExport) && configuration.GoogleCloudStorageAuthenticationMethodExport == GoogleAuthenticationMethod.Certificate)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google private certificate key path is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageJsonKeyPathExport) && configuration.GoogleCloudStorageAuthenticationMethodExport == GoogleAuthenticationMethod.JSON)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google JSON file path is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageBucketNameExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google Cloud Storage bucket name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.AmazonStorage)
            {
                // All four Amazon S3 settings are required for an S3 source, each reported as its
                // own entry.
                if (string.IsNullOrEmpty(configuration.AmazonStorageAccessKeyExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Amazon S3 access key is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }

                if (string.IsNullOrEmpty(configuration.AmazonStorageSecretKeyExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Amazon S3 secret key is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }

                if (string.IsNullOrEmpty(configuration.AmazonStorageBucketNameExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Amazon S3 bucket name is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }

                if (string.IsNullOrEmpty(configuration.AmazonStorageBucketRegionExport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Amazon S3 bucket region is missing", Section = ConfigurationErrorSection.SourcePlatform });
                    result = false;
                }
            }

            // Destination checks start here. They are separate if statements, not part of the
            // source chain, so they run whatever source branch ran before. Errors from here on use
            // the DestinationPlatform section.
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.Gmail || configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleVault)
            {
                if (string.IsNullOrEmpty(configuration.GMailAdminName))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google service account administrator name is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.GMailDomain))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google domain name is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
                // The test name is only required when runningTest is true. The & evaluates both
                // sides but gives the same result as && here.
                if (string.IsNullOrEmpty(configuration.GMailTestName) & runningTest)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google test user name is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }

                // Import key material follows GoogleImportAuthenticationMethod, independent of the
                // export method above. Certificate needs the service account email and certificate
                // path; JSON needs the JSON file.
                if (string.IsNullOrEmpty(configuration.ImportGoogleServiceAccountEmail) && configuration.GoogleImportAuthenticationMethod == GoogleAuthenticationMethod.Certificate)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google service account email name is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.ImportGoogleCertificatePath) && configuration.GoogleImportAuthenticationMethod == GoogleAuthenticationMethod.Certificate)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google certificate path is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.ImportGoogleJsonPath) && configuration.GoogleImportAuthenticationMethod == GoogleAuthenticationMethod.JSON)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google JSON file path is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
            }

            // These import checks mirror the Exchange export checks but read the fields without
            // the Export suffix. Both sides are validated in one call when both source and
            // destination are Exchange.
            if (configuration.IsExchangeWsImport())
            {

                if (string.IsNullOrEmpty(configuration.ExchangeWsAdminName))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Exchange administrator user name is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }

                // Modern authentication on the import side lets the password be empty. This reads
                // ExchangeWsAuthenticationMethod, not the export setting, so the two sides can
                // differ.
                var authModern = configuration.ExchangeWsAuthenticationMethod == ExchangeWSAuthenticationMethod.Modern;

                if (string.IsNullOrEmpty(configuration.ExchangeWsAdminPassword) && !authModern)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Exchange administrator password is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.ExchangeWsAutoDiscoveryUrl))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Exchange auto discover URL is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.ExchangeWsDomainName))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Exchange domain name is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.ExchangeWsTestUserName))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Exchange test user name is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
            }

            if (configuration.MigrationPlatformImport == MigrationPlatformImport.AzureStorage)
            {
                // The Azure import checks repeat the export pattern on the Import fields. The
                // account name, key and container are always required, and the key URL, client id
                // and secret become required together once any one of them is set.
                if (string.IsNullOrEmpty(configuration.AzureStorageAccountNameImport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Azure Storage account name is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.AzureStorageAccountKeyImport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Azure Storage account key is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
                if (string.IsNullOrEmpty(configuration.AzureStorageContainerNameImport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Azure Storage container name is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
                // Starting from the key URL: when it is set, both client fields must be present.
                // These Adds have no duplicate lookup, and the blocks after it look for their
                // messages before adding them.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlImport))
                {
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientIdImport))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "Azure application client id is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                        result = false;
                    }

                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientSecretImport))
                    {
                        missingValues.Add(new ConfigurationError() { Message = "Azure application client secret is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                        result = false;
                    }
                }

                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientIdImport))
                {
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlImport))
                    {
                        // Skipped when an entry with this exact message text is already in the
                        // list, so one missing key URL is not listed twice by this block and the
                        // next.
                        if (!missingValues.Any(o => o.Message.Equals("An encryption key URL is required when using Azure disk encryption")))
                        {
                            missingValues.Add(new ConfigurationError() { Message = "An encryption key URL is required when using Azure disk encryption", Section = ConfigurationErrorSection.DestinationPlatform });
                            result = false;
                        }
                    }
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientSecretImport))
                    {
                        if (!missingValues.Any(o => o.Message.Equals("Azure application client secret is missing")))
                        {
                            missingValues.Add(new ConfigurationError() { Message = "Azure application client secret is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                            result = false;
                        }
                    }
                }

                // Starting from the client secret: when it is the only encryption setting present,
                // this block reports both the key URL and the client id as missing.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientSecretImport))
                {
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlImport))
                    {
                        if (!missingValues.Any(o => o.Message.Equals("An encryption key URL is required when using Azure disk encryption")))
                        {

                            missingValues.Add(new ConfigurationError() { Message = "An encryption key URL is required when using Azure disk encryption", Section = ConfigurationErrorSection.DestinationPlatform });
                            result = false;
                        }
                    }
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientIdImport))
                    {
                        if (!missingValues.Any(o => o.Message.Equals("Azure application client id is missing")))
                        {
                            missingValues.Add(new ConfigurationError() { Message = "Azure application client id is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                            result = false;
                        }
                    }
                }

                // Key-vault encryption and a local encryption key path exclude each other on the
                // import side. Only having both set is an error.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlImport) && !string.IsNullOrEmpty(configuration.AzureCloudStorageEncryptionKeyPathImport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Local disk encryption key path should not be set when using Azure disk encryption", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
            }

            if (configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage)
            {
                // Google Cloud Storage import requires the domain, service account email and
                // bucket name, plus the key file that matches the import authentication method.
                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageDomainNameImport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google domain is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageServiceAccountEmailImport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google service account email is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }

                // Certificate authentication needs the private key path and JSON authentication
                // needs the JSON key path. The import method is read separately from the export
                // method.
                if (string.IsNullOrEmpty(configuration.GoogleCloudStoragePrivateKeyPathImport) && configuration.GoogleCloudStorageAuthenticationMethodImport == GoogleAuthenticationMethod.Certificate)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google private certificate key path is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageJsonKeyPathImport) && configuration.GoogleCloudStorageAuthenticationMethodImport == GoogleAuthenticationMethod.JSON)
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google JSON file path is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageBucketNameImport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Google Cloud Storage bucket name is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }

                // A KMS key name and a local encryption key path exclude each other. Only having
                // both set is an error; having neither, or just one, is accepted.
                if (!string.IsNullOrEmpty(configuration.GoogleCloudStorageKMSKeyFullNameImport) && !string.IsNullOrEmpty(configuration.GoogleCloudStorageEncryptionKeyPathImport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Encryption key path should not be set when using cloud key encryption", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
            }

            if (configuration.MigrationPlatformImport == MigrationPlatformImport.AmazonStorage)
            {
                // Amazon S3 import requires the same four settings as export, read from the Import
                // fields.
                if (string.IsNullOrEmpty(configuration.AmazonStorageAccessKeyImport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Amazon S3 access key is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }

                if (string.IsNullOrEmpty(configuration.AmazonStorageSecretKeyImport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Amazon S3 secret key is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }

                if (string.IsNullOrEmpty(configuration.AmazonStorageBucketNameImport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Amazon S3 bucket name is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }

                if (string.IsNullOrEmpty(configuration.AmazonStorageBucketRegionImport))
                {
                    missingValues.Add(new ConfigurationError() { Message = "Amazon S3 bucket region is missing", Section = ConfigurationErrorSection.DestinationPlatform });
                    result = false;
                }
            }

            // The application name is checked for every configuration, whatever the source and
            // destination, and its error is filed under GeneralSettings.
            if (string.IsNullOrEmpty(configuration.ApplicationName))
            {
                missingValues.Add(new ConfigurationError() { Message = "Please enter a valid application name", Section = ConfigurationErrorSection.GeneralSettings });
                result = false;
            }

            // False if any check above failed. missingValues then holds one new entry per failed
            // check, except where an Azure text-match lookup found the same message already
            // present.
            return result;
        }
    }
}
