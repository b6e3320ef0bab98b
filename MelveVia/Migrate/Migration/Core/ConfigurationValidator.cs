/*
 * Checks a migration job's settings by reading a Configuration object and recording each required
 * value that is empty and each pair of values that may not be set together. One static method does
 * the work in a fixed order. First a single source-platform chain runs, then a group of
 * destination-platform checks, then one general-settings check. Each problem becomes a
 * ConfigurationError tagged with a Section and appended to a list the caller owns and passes by
 * reference. The boolean result only tells whether this call appended anything, so callers that
 * need the full set of problems must read the list; no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Static checker for a migration job's settings. It appends one error per missing or
    /// conflicting value and never stops at the first one, so the caller sees every problem in one
    /// pass.
    /// </summary>
    public class ConfigurationValidator
    {
        /// <summary>
        /// The constructor holds no state. All checking goes through the static method.
        /// </summary>
        public ConfigurationValidator()
        {
        }

        /// <summary>
        /// Returns true only when no check in this call added an entry. Entries are appended to
        /// missingValues, which must already exist and is never cleared, so earlier entries stay in
        /// the list. A null configuration fails on the first property read.
        /// </summary>
        public static bool CheckRequiredConfigValues(Configuration configuration, bool runningTest,
            ref List<ConfigurationError> missingValues)
        {
            // Starts true and is only ever set to false. The method does not read the list to
            // decide the result. So entries the caller added earlier do not make this call return
            // false.
            var allCorrect = true;
            // Source checks form one if/else-if chain. Only the first matching source platform is
            // checked. A platform that matches none of these branches adds no source errors.
            if (configuration.IsExchangeWsExport())
            {
                // String.IsNullOrEmpty treats null and the empty string alike, but a value of only
                // spaces passes. So in every check of this method, whitespace-only text counts as
                // present.
                if (string.IsNullOrEmpty(configuration.ExchangeWsAdminNameExport))
                {
                    // Each error sets only Message and Section. The message comes from el.azs with
                    // a fixed numeric id, and the later duplicate searches match entries only by
                    // calling el.azs again with the same id.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266277244), Section = ConfigurationErrorSection.SourcePlatform});
                    // Every branch that appends also clears allCorrect, and no branch clears it
                    // without appending. This keeps the returned flag in step with what this call
                    // added to the list.
                    allCorrect = false;
                }

                // With Modern authentication no admin password is needed, so only the password
                // check is waived. Admin name, discovery URL, domain and test user are still
                // required.
                var isModernAuthEnabled = configuration.ExchangeWsAuthenticationMethodExport ==
                                           ExchangeWSAuthenticationMethod.Modern;
                // An empty password is an error only when the method is not Modern. For example,
                // method Modern with an empty password adds nothing.
                if (string.IsNullOrEmpty(configuration.ExchangeWsAdminPasswordExport) && !isModernAuthEnabled)
                {
                    // Both conditions must hold. An empty password under any method other than
                    // Modern adds exactly this one entry, independent of the admin-name check
                    // above.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266277197), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                // The discovery URL is checked only for presence. Its format is never inspected,
                // so any non-empty text is accepted.
                if (string.IsNullOrEmpty(configuration.ExchangeWsAutoDiscoveryUrlExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266277128), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.ExchangeWsDomainNameExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266277067), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }
                
                if (string.IsNullOrEmpty(configuration.ExchangeWsTestUserNameExport))
                {
                    // Unlike the Zimbra and Google sources, this test user is required whether or
                    // not runningTest is set. Example: an Exchange source under Modern with every
                    // field empty adds four entries (name, URL, domain, test user), and five under
                    // any other method.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276995), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.Imap)
            {
                // The server address is checked before the authentication switch, so it is
                // reported for every IMAP authentication value.
                if (string.IsNullOrEmpty(configuration.ImapServerAddress))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276953), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                // GssApi and ProxyAuth need admin credentials, and UserCredentials needs test
                // credentials. Any other IMAP authentication value checks only the server address.
                if (configuration.ImapAuthentication == ImapAuthentication.GssApi ||
                    configuration.ImapAuthentication == ImapAuthentication.ProxyAuth)
                {

                    // For GssApi and ProxyAuth, name and password are checked independently, so
                    // both, one or neither may be reported. The test credentials are not read in
                    // this case.
                    if (string.IsNullOrEmpty(configuration.ImapAdminName))
                    {
                        missingValues.Add(new ConfigurationError {Message = el.azs(266276924), Section = ConfigurationErrorSection.SourcePlatform});
                        allCorrect = false;
                    }

                    if (string.IsNullOrEmpty(configuration.ImapAdminPassword))
                    {
                        missingValues.Add(new ConfigurationError {Message = el.azs(266276895), Section = ConfigurationErrorSection.SourcePlatform});
                        allCorrect = false;
                    }
                }
                else if (configuration.ImapAuthentication == ImapAuthentication.UserCredentials)
                {
                    // For UserCredentials the admin fields are not read at all, so leftover admin
                    // values neither help nor hurt.
                    if (string.IsNullOrEmpty(configuration.ImapTestName))
                    {
                        missingValues.Add(new ConfigurationError {Message = el.azs(266276834), Section = ConfigurationErrorSection.SourcePlatform});
                        allCorrect = false;
                    }

                    // Example: UserCredentials with the test name set and the test password empty
                    // adds one entry, and a second if the server address is also empty.
                    if (string.IsNullOrEmpty(configuration.ImapTestPassword))
                    {
                        missingValues.Add(new ConfigurationError {Message = el.azs(266276828), Section = ConfigurationErrorSection.SourcePlatform});
                        allCorrect = false;
                    }
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.Zimbra)
            {
                // Server address, admin name and admin password are required in every mode. Only
                // the test user depends on runningTest.
                if (string.IsNullOrEmpty(configuration.ZimbraServerAddress))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276770), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                // The test user name is required only when runningTest is true. The
                // non-short-circuit & evaluates both sides, but the outcome matches &&.
                if (string.IsNullOrEmpty(configuration.ZimbraTestUserName) & runningTest)
                {
                    // With runningTest false, an empty test user gives true & false, which is
                    // false, so nothing is added. With runningTest true it gives true & true, and
                    // the entry is added.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276743), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                // Example: a Zimbra source with all four fields empty adds four entries during a
                // test run and three when runningTest is false.
                if (string.IsNullOrEmpty(configuration.ZimbraAdminName))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276715), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.ZimbraAdminPassword))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276684), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration ||
                     configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
            {
                // GoogleAppsMigration and GoogleVault reach this same branch, and nothing below
                // tells them apart.
                if (string.IsNullOrEmpty(configuration.GoogleExportAdminName))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276625), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleExportDomain))
                {
                    // The domain, like the admin name, is required for every authentication
                    // method.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276605), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                // As with Zimbra, the test name matters only during a test run.
                if (string.IsNullOrEmpty(configuration.GoogleExportTestName) & runningTest)
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276548), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                // Service account email and certificate path are required only for P12. JSON needs
                // only the JSON path. Any other method requires neither.
                if (string.IsNullOrEmpty(configuration.ExportGoogleServiceAccountEmail) &&
                    configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.P12)
                {
                    // Each P12 requirement is its own check, so a P12 source missing both the
                    // email and the certificate path adds two entries.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276499), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.ExportGoogleCertificatePath) &&
                    configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.P12)
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276453), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }
                
                if (string.IsNullOrEmpty(configuration.ExportGoogleJsonPath) &&
                    configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.JSON)
                {
                    // With method JSON the email and certificate conditions are false whatever
                    // their values, so only the JSON path can be reported. With P12 the JSON path
                    // is never checked.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276410), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.Dropbox)
            {
                // Dropbox needs both the test user and the authorisation code on every call.
                // runningTest has no effect in this branch.
                if (string.IsNullOrEmpty(configuration.DropboxTestUserNameExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276356), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.DropboxAuthorisationCodeExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276329), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.Box)
            {
                // Box requires the JWT configuration file path, the admin email and the test user,
                // each checked only for being empty. This method does not open the file.
                if (string.IsNullOrEmpty(configuration.JWTConfigurationFile))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276279), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.BoxAdminEmailExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276253), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.BoxTestUserNameExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276220), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }
            }
            else if (configuration.IsSharePointOnPremise(true))
            {
                // IsSharePointOnPremise is called with true here. Because this is an else-if
                // chain, any platform tested earlier wins if its condition also holds.
                if (string.IsNullOrEmpty(configuration.SharePointOnPremiseAdminNameExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276189), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                // No authentication-method exemption applies here, so the password is always
                // required for this source.
                if (string.IsNullOrEmpty(configuration.SharePointOnPremiseAdminPasswordExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276132), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.SharePointOnPremiseDomainNameExport))
                {
                    // Example: an on-premise source with all three fields empty adds three
                    // entries.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276109), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.AzureStorage)
            {
                // Account name, key and container name are always required. The encryption
                // settings that follow are optional, but once a key URL, a client id or a client
                // secret is given, the rest of that set must be complete. A tenant id on its own
                // triggers nothing.
                if (string.IsNullOrEmpty(configuration.AzureStorageAccountNameExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276055), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.AzureStorageAccountKeyExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266276020), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.AzureStorageContainerNameExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275988), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                // When a key URL is given, client id, client secret and tenant id must all be
                // present. These three adds are not deduplicated, because they run first in this
                // branch.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlExport))
                {
                    // Example: a key URL with client id, secret and tenant all empty adds three
                    // entries here. The client-id and client-secret blocks below then do not run,
                    // because both values are empty.
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientIdExport))
                    {
                        missingValues.Add(new ConfigurationError {Message = el.azs(266275963), Section = ConfigurationErrorSection.SourcePlatform});
                        allCorrect = false;
                    }

                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientSecretExport))
                    {
                        // This add uses the same message id that the client-id block searches for,
                        // which lets that block skip a repeat of the secret error.
                        missingValues.Add(new ConfigurationError {Message = el.azs(266277516), Section = ConfigurationErrorSection.SourcePlatform});
                        allCorrect = false;
                    }

                    if (string.IsNullOrEmpty(configuration.AzureStorageTenantIdExport))
                    {
                        // The tenant message id is shared by this add, both later source tenant
                        // checks, and the destination Azure tenant checks.
                        missingValues.Add(new ConfigurationError {Message = el.azs(266277465), Section = ConfigurationErrorSection.SourcePlatform});
                        allCorrect = false;
                    }
                }

                // Setting a client id without the rest of the set is also reported. Each add first
                // searches the whole list for the same message, ignoring case. So a value already
                // reported by the key-URL block is not listed twice. For example, with key URL and
                // client id set but secret empty, the secret error is added once.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientIdExport))
                {
                    // Reaching here means a client id is set. An empty key URL is the case the
                    // key-URL block above cannot see, because that block needs a URL to run.
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlExport))
                    {
                        // The message used for a missing key URL here differs from the one used in
                        // the client-secret block below. If both client id and secret are set
                        // without a key URL, both messages can appear.
                        if (!missingValues.Any(c => c.Message.Equals(el.azs(266277541), StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // The Any scan walks the whole list, including entries the caller
                            // passed in. If a matching message is already there, this add is
                            // skipped and allCorrect is left unchanged, so this check then adds
                            // nothing and does not affect the result.
                            missingValues.Add(new ConfigurationError {Message = el.azs(266277541), Section = ConfigurationErrorSection.SourcePlatform});
                            allCorrect = false;
                        }
                    }

                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientSecretExport))
                    {
                        // Equals is called on each entry's Message, so the list must hold no entry
                        // with a null Message, or Any throws NullReferenceException before the
                        // add.
                        if (!missingValues.Any(c => c.Message.Equals(el.azs(266277516), StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // InvariantCultureIgnoreCase means an existing entry whose text
                            // differs only in letter case still counts as a match.
                            missingValues.Add(new ConfigurationError {Message = el.azs(266277516), Section = ConfigurationErrorSection.SourcePlatform});
                            allCorrect = false;
                        }
                    }

                    if (string.IsNullOrEmpty(configuration.AzureStorageTenantIdExport))
                    {
                        // Example: client id set with key URL, secret and tenant all empty. This
                        // block adds the key URL, secret and tenant messages, three entries in
                        // all, and the client-secret block below is skipped.
                        if (!missingValues.Any(c => c.Message.Equals(el.azs(266277465), StringComparison.InvariantCultureIgnoreCase)))
                        {
                            missingValues.Add(new ConfigurationError {Message = el.azs(266277465), Section = ConfigurationErrorSection.SourcePlatform});
                            allCorrect = false;
                        }
                    }
                }

                // This is the same completeness rule, triggered by a client secret. The duplicate
                // search covers everything added so far in this call, including entries from the
                // blocks above.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientSecretExport))
                {
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlExport))
                    {
                        if (!missingValues.Any(c => c.Message.Equals(el.azs(266277427), StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // Example: only a secret set and everything else empty. This block
                            // adds the key URL, client id and tenant messages, three entries,
                            // while the two blocks above do not run.
                            missingValues.Add(new ConfigurationError {Message = el.azs(266277427), Section = ConfigurationErrorSection.SourcePlatform});
                            allCorrect = false;
                        }
                    }

                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientIdExport))
                    {
                        // The search matches only entries made with this same message id, so it is
                        // not matched by the entry the key-URL block adds for a missing client id.
                        if (!missingValues.Any(c => c.Message.Equals(el.azs(266277402), StringComparison.InvariantCultureIgnoreCase)))
                        {
                            missingValues.Add(new ConfigurationError {Message = el.azs(266277402), Section = ConfigurationErrorSection.SourcePlatform});
                            allCorrect = false;
                        }
                    }

                    if (string.IsNullOrEmpty(configuration.AzureStorageTenantIdExport))
                    {
                        // Example: client id and secret set, tenant empty, no key URL. The
                        // client-id block adds the tenant message first, this scan finds it, and
                        // the tenant is reported once.
                        if (!missingValues.Any(c => c.Message.Equals(el.azs(266277465), StringComparison.InvariantCultureIgnoreCase)))
                        {
                            missingValues.Add(new ConfigurationError {Message = el.azs(266277465), Section = ConfigurationErrorSection.SourcePlatform});
                            allCorrect = false;
                        }
                    }
                }

                // A key URL and a decryption key path together count as a conflict, not as a
                // missing value. Only one of the two may be set.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlExport) &&
                    !string.IsNullOrEmpty(configuration.AzureCloudStorageDecryptionKeyPathExport))
                {
                    // This conflict test does not depend on the credential checks above, so one
                    // call can add both missing-value entries and this conflict entry. A
                    // decryption key path with no key URL adds nothing.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275904), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorage)
            {
                // Domain name and bucket name are required for every authentication method. A
                // source with both empty adds two entries no matter which key checks apply.
                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageDomainNameExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275815), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageServiceAccountEmailExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275790), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                // The private key path is needed only for P12, and the JSON key path only for
                // JSON. The service account email is required for either method.
                if (string.IsNullOrEmpty(configuration.GoogleCloudStoragePrivateKeyPathExport) && configuration.GoogleCloudStorageAuthenticationMethodExport == GoogleAuthenticationMethod.P12)
                {
                    // A method other than P12 or JSON makes both key-path conditions false, so no
                    // key path is required at all.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275743), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageJsonKeyPathExport) && configuration.GoogleCloudStorageAuthenticationMethodExport == GoogleAuthenticationMethod.JSON)
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275743), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageBucketNameExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275689), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }
            }
            else if (configuration.MigrationPlatform == MigrationPlatformExport.AmazonStorage)
            {
                // All four Amazon fields are plain presence checks. The region text is not
                // compared with any list, so any non-empty value passes.
                if (string.IsNullOrEmpty(configuration.AmazonStorageAccessKeyExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275632), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.AmazonStorageSecretKeyExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275629), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.AmazonStorageBucketNameExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275593), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.AmazonStorageBucketRegionExport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275557), Section = ConfigurationErrorSection.SourcePlatform});
                    allCorrect = false;
                }
            }

            // Destination checks are separate if statements, not one chain with the source checks.
            // So source and destination errors can both be reported, each under its own Section.
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleAppsMigration ||
                configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleVault)
            {
                // This branch reads GMail-prefixed and Import-prefixed properties, separate from
                // the Export-prefixed ones read for a Google source. So Google on both sides needs
                // both sets filled.
                if (string.IsNullOrEmpty(configuration.GMailAdminName))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275527), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.GMailDomain))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275475), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                // The test name is required only when runningTest is true.
                if (string.IsNullOrEmpty(configuration.GMailTestName) & runningTest)
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275450), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.ImportGoogleServiceAccountEmail) &&
                    configuration.GoogleImportAuthenticationMethod == GoogleAuthenticationMethod.P12)
                {
                    // The P12 rules mirror the source branch but read
                    // GoogleImportAuthenticationMethod, so source and destination may use
                    // different methods and are judged separately.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275393), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.ImportGoogleCertificatePath) &&
                    configuration.GoogleImportAuthenticationMethod == GoogleAuthenticationMethod.P12)
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275355), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }
                
                if (string.IsNullOrEmpty(configuration.ImportGoogleJsonPath) &&
                    configuration.GoogleImportAuthenticationMethod == GoogleAuthenticationMethod.JSON)
                {
                    // Example: a test run with admin name, domain and test name empty, under
                    // method JSON with an empty JSON path, adds four destination entries.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275304), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }
            }
            
            // This check is independent of the Google destination check above. Whenever
            // IsExchangeWsImport is true, its requirements are added as well.
            if (configuration.IsExchangeWsImport())
            {
                if (string.IsNullOrEmpty(configuration.ExchangeWsAdminName) )
                {
                    // The destination reads the unsuffixed Exchange properties, not the Export
                    // ones. So when both sides are Exchange, each side's settings are checked on
                    // their own and tagged with their own Section.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275262), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                // This is the destination counterpart of the source rule. Modern authentication
                // waives only the admin password.
                var isModernAuthEnabled = configuration.ExchangeWsAuthenticationMethod ==
                                          ExchangeWSAuthenticationMethod.Modern;
                if (string.IsNullOrEmpty(configuration.ExchangeWsAdminPassword) && !isModernAuthEnabled)
                {
                    // Example: destination method Modern with an empty password adds nothing here.
                    // The source password rule depends only on
                    // ExchangeWsAuthenticationMethodExport.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275185), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.ExchangeWsAutoDiscoveryUrl) )
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275145), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.ExchangeWsDomainName) )
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275077), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.ExchangeWsTestUserName))
                {
                    // As for the source, the destination test user is required whether or not
                    // runningTest is set.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266275038), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }
            }
            
            // The Azure, Google Cloud Storage and Amazon destinations form one chain, so at most
            // one of them is checked.
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.AzureStorage)
            {
                // This chain is separate from the Exchange if above, so an Azure, Google Cloud
                // Storage or Amazon destination is checked whatever the Exchange result was.
                if (string.IsNullOrEmpty(configuration.AzureStorageAccountNameImport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266274966), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.AzureStorageAccountKeyImport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266274935), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.AzureStorageContainerNameImport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266274903), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                // A destination key URL requires client id, secret and tenant id. These first adds
                // are not deduplicated.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlImport))
                {
                    // Destination entries carry DestinationPlatform, but the duplicate searches
                    // below compare only Message, never Section.
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientIdImport))
                    {
                        missingValues.Add(new ConfigurationError {Message = el.azs(266277271), Section = ConfigurationErrorSection.DestinationPlatform});
                        allCorrect = false;
                    }

                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientSecretImport))
                    {
                        missingValues.Add(new ConfigurationError {Message = el.azs(266277322), Section = ConfigurationErrorSection.DestinationPlatform});
                        allCorrect = false;
                    }

                    if (string.IsNullOrEmpty(configuration.AzureStorageTenantIdImport))
                    {
                        // This add is not deduplicated and shares its message id with the source
                        // tenant checks. The list can therefore hold a source and a destination
                        // entry with the same message, told apart only by Section.
                        missingValues.Add(new ConfigurationError {Message = el.azs(266277465), Section = ConfigurationErrorSection.DestinationPlatform});
                        allCorrect = false;
                    }
                }

                // These duplicate searches use the default Equals, which is ordinal and
                // case-sensitive, unlike the case-insensitive searches on the source side. The
                // list also holds the source entries. So a message id shared with the source
                // checks, such as the tenant id message, is skipped here if the source side
                // already added it.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientIdImport))
                {
                    // The client-id and client-secret blocks use the same key-URL message id. So
                    // with both set and no URL, the key URL is reported once, by whichever block
                    // runs first.
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlImport))
                    {
                        if (!missingValues.Any(c => c.Message.Equals(el.azs(266277347))))
                        {
                            // Example: destination client id set with key URL, secret and tenant
                            // empty, and no source tenant entry, adds three entries. If the source
                            // side already added its tenant message, only two are added.
                            missingValues.Add(new ConfigurationError {Message = el.azs(266277347), Section = ConfigurationErrorSection.DestinationPlatform});
                            allCorrect = false;
                        }
                    }

                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientSecretImport))
                    {
                        if (!missingValues.Any(c => c.Message.Equals(el.azs(266277322))))
                        {
                            missingValues.Add(new ConfigurationError {Message = el.azs(266277322), Section = ConfigurationErrorSection.DestinationPlatform});
                            allCorrect = false;
                        }
                    }

                    if (string.IsNullOrEmpty(configuration.AzureStorageTenantIdImport))
                    {
                        if (!missingValues.Any(c => c.Message.Equals(el.azs(266277465))))
                        {
                            // When the scan matches, neither the list nor allCorrect changes, so
                            // for that case this check adds nothing and leaves the result alone.
                            missingValues.Add(new ConfigurationError {Message = el.azs(266277465), Section = ConfigurationErrorSection.DestinationPlatform});
                            allCorrect = false;
                        }
                    }
                }

                // Same completeness rule, triggered by the destination client secret.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientSecretImport))
                {
                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlImport))
                    {
                        if (!missingValues.Any(c => c.Message.Equals(el.azs(266277347))))
                        {
                            missingValues.Add(new ConfigurationError {Message = el.azs(266277347), Section = ConfigurationErrorSection.DestinationPlatform});
                            allCorrect = false;
                        }
                    }

                    if (string.IsNullOrEmpty(configuration.AzureStorageEncryptionClientIdImport))
                    {
                        if (!missingValues.Any(c => c.Message.Equals(el.azs(266277271))))
                        {
                            // This client-id message id matches the one in the key-URL block's
                            // add. Example: key URL and secret set, client id empty: the key-URL
                            // block adds it, this scan finds it, and it appears once.
                            missingValues.Add(new ConfigurationError {Message = el.azs(266277271), Section = ConfigurationErrorSection.DestinationPlatform});
                            allCorrect = false;
                        }
                    }

                    if (string.IsNullOrEmpty(configuration.AzureStorageTenantIdImport))
                    {
                        if (!missingValues.Any(c => c.Message.Equals(el.azs(266277465))))
                        {
                            missingValues.Add(new ConfigurationError {Message = el.azs(266277465), Section = ConfigurationErrorSection.DestinationPlatform});
                            allCorrect = false;
                        }
                    }
                }

                // A key URL and an encryption key path cannot both be set.
                if (!string.IsNullOrEmpty(configuration.AzureStorageEncryptionKeyUrlImport) &&
                    !string.IsNullOrEmpty(configuration.AzureCloudStorageEncryptionKeyPathImport))
                {
                    // The conflict is between the destination key URL and
                    // AzureCloudStorageEncryptionKeyPathImport. A key path alone adds nothing, and
                    // this entry can sit alongside missing-credential entries.
                    missingValues.Add(new ConfigurationError {Message = el.azs(266274874), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }
            }
            else if (configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage)
            {
                // Domain name, service account email and bucket name are required for every
                // authentication method on this destination.
                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageDomainNameImport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266274777), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageServiceAccountEmailImport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266274720), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                // As on the source, any method other than P12 or JSON requires neither key path.
                // The two key-path checks here use different message ids.
                if (string.IsNullOrEmpty(configuration.GoogleCloudStoragePrivateKeyPathImport) && configuration.GoogleCloudStorageAuthenticationMethodImport == GoogleAuthenticationMethod.P12)
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266274673), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageJsonKeyPathImport) && configuration.GoogleCloudStorageAuthenticationMethodImport == GoogleAuthenticationMethod.JSON)
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266274627), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.GoogleCloudStorageBucketNameImport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266274600), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                // A KMS key name and an encryption key path together are a conflict. Each one
                // alone is accepted.
                if (!string.IsNullOrEmpty(configuration.GoogleCloudStorageKMSKeyFullNameImport))
                {
                    // The nested ifs act as a single && test: only when both the KMS name and the
                    // key path are non-empty is the conflict entry added.
                    if (!string.IsNullOrEmpty(configuration.GoogleCloudStorageEncryptionKeyPathImport))
                    {
                        missingValues.Add(new ConfigurationError {Message = el.azs(266274547), Section = ConfigurationErrorSection.DestinationPlatform});
                        allCorrect = false;
                    }
                }
            }
            else if (configuration.MigrationPlatformImport == MigrationPlatformImport.AmazonStorage)
            {
                // These checks mirror the source ones but read the Import properties. With Amazon
                // on both sides and every field empty, eight platform entries are added, four
                // under each Section.
                if (string.IsNullOrEmpty(configuration.AmazonStorageAccessKeyImport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266274471), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.AmazonStorageSecretKeyImport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266274432), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.AmazonStorageBucketNameImport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266274428), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }

                if (string.IsNullOrEmpty(configuration.AmazonStorageBucketRegionImport))
                {
                    missingValues.Add(new ConfigurationError {Message = el.azs(266274392), Section = ConfigurationErrorSection.DestinationPlatform});
                    allCorrect = false;
                }
            }

            // The application name is always required, whatever the platforms. It is reported
            // under GeneralSettings.
            if (string.IsNullOrEmpty(configuration.ApplicationName))
            {
                // This check runs last, after both platform stages, so its entry follows any
                // platform entries this call appended. It also runs when no platform branch
                // matched, so in that case it is the only check that can make the result false.
                missingValues.Add(new ConfigurationError {Message = el.azs(266274362), Section = ConfigurationErrorSection.GeneralSettings});
                allCorrect = false;
            }

            // True means this call added nothing to the list.
            return allCorrect;
        }
    }
}
