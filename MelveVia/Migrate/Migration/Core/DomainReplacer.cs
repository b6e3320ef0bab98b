/*
 * Rewrites the addresses found in migrated items and ACLs from their source forms to their target
 * forms. ReplaceDomainAddreses is the entry point. It may strip a Google test domain, then stops
 * if replacement is turned off for the item type. Next it fills the source domain and address sets
 * once, and tries in turn the CSV table (ACL scope first), the configured exact pairs when only
 * those are allowed, the per-user table, and finally the configured suffix pairs. All of this
 * state is static and shared by every caller under _synchObject, and it is built from the first
 * Configuration seen, so ClearCache must run before a different configuration can take effect.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using MelveVia.Migrate.Migration.Core.Attributes;

namespace MelveVia.Migrate.Migration.Core;

public class DomainReplacer
{
    private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(typeof(DomainReplacer).FullName);
    
    /// <summary>
    /// Exact-match table loaded lazily from the CSV file and kept until ClearCache; null means not
    /// yet loaded.
    /// </summary>
    private static Dictionary<string, string> _domainReplacementsTable;
    /// <summary>
    /// Maps each user's export name to its import name; built once by getUserReplacementsTable.
    /// </summary>
    private static Dictionary<string, string> _userReplacementsTable;
    private static readonly object _synchObject = new object();
    /// <summary>
    /// Both sets compare case-insensitively and are filled only once per cache lifetime by
    /// setDomainReplacementsFromConfiguration.
    /// </summary>
    private static HashSet<string> _sourceDomains = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    private static HashSet<string> _sourceEmailAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Set once the two sets above have been seeded, so later calls skip seeding even if given
    /// another Configuration.
    /// </summary>
    private static bool _setConfiguration = false;
    /// <summary>
    /// Assigning a new set replaces the shared one, and lookups then use that set's own comparer,
    /// which may be case-sensitive.
    /// </summary>
    public static HashSet<string> SourceDomains { get => _sourceDomains; set => _sourceDomains = value; }
    public static HashSet<string> SourceEmailAddresses { get => _sourceEmailAddresses; set => _sourceEmailAddresses = value; }

    /// <summary>
    /// Resets every cache under the lock, so the next ReplaceDomainAddreses call reloads the tables
    /// and reseeds the sets from the Configuration it is given.
    /// </summary>
    public static void ClearCache()
    {
        lock (_synchObject)
        {
            _domainReplacementsTable = null;
            _userReplacementsTable = null;
            SourceDomains.Clear();
            SourceEmailAddresses.Clear();
            _setConfiguration = false;
        }
    }
    
    /// <summary>
    /// Returns null whenever no replacements file is configured, even if a table is already cached.
    /// Otherwise it returns the cached table or parses the file on first use. On a parse failure
    /// only the message is kept in a new Exception; the cache stays null, so the next call tries
    /// again.
    /// </summary>
    public static Dictionary<string, string> GetDomainReplacementsTable(Configuration configuration)
    {
        lock (_synchObject)
        {
            if (string.IsNullOrEmpty(configuration.DomainReplacementsFile))
            {
                return null;
            }

            if (_domainReplacementsTable != null)
            {
                return _domainReplacementsTable;
            }

            try
            {
                _domainReplacementsTable = Common.CsvHelper.ParseNameValueFileDictionary(
                    configuration.DomainReplacementsFile, true);
                Logger.Debug("Loaded {0} replacement mappings from {1}.", _domainReplacementsTable.Count,
                    configuration.DomainReplacementsFile);

                return _domainReplacementsTable;
            }
            catch (Exception exc)
            {
                throw new Exception(string.Format("Exception loading domain replacements table: {0}", exc.Message));
            }
        }
    }

    public static void ReplaceDomainAddreses(ref string address, DomainReplacementType type, Configuration configuration,
        AclItem aclItem = null)
    {
        // Checking if the Google Domain stripping option is enabled. We will then
        // attempt to strip the test domain from the address.
        if (configuration.GoogleExportStripTestDomain)
        {
            // Stripping happens only for the Google export platforms and before the per-type check
            // below, so it changes the address even when replacement is turned off for that type.
            if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration
                || configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
            {
                var origAddress = address;
                if (GoogleAddressUtil.TryStripTestDomain(ref address))
                    Logger.Debug("Stripped test domain from {0} to produce {1}", origAddress, address);
            }
        }

        // Returns when the flag for the given type is off; a type not listed here goes on to
        // replacement.
        switch (type)
        {
            case DomainReplacementType.Appointment:
                if (!configuration.DomainReplacementAppointment)
                {
                    return;
                }
                break;
            case DomainReplacementType.Contact:
                if (!configuration.DomainReplacementContact)
                {
                    return;
                }
                break;
            case DomainReplacementType.Email:
                if (!configuration.DomainReplacementEmail)
                {
                    return;
                }
                break;
            case DomainReplacementType.Site:
                if (!configuration.DomainReplacementSite)
                {
                    return;
                }
                break;
            case DomainReplacementType.Task:
                if (!configuration.DomainReplacementTask)
                {
                    return;
                }
                break;
            case DomainReplacementType.User:
                if (!configuration.DomainReplacementUser)
                {
                    return;
                }
                break;
        }
        // The source sets must be seeded before the user-table check further down reads them.
        setDomainReplacementsFromConfiguration(configuration);
        // ACL addresses on groups.
        if (aclItem != null)
        {
            // For an ACL, the group's global scope string is looked up in the CSV table first. On
            // a match, the address and the ACL scope both come from the replaced string, and no
            // other step runs.
            string aclAddress = aclItem.GetGlobalScopeString();
            if (aclAddress != null && StringUtil.ReplaceExactMatch(GetDomainReplacementsTable(configuration), ref aclAddress))
            {
                setAclItemValues(aclAddress, ref address, ref aclItem);
                return;
            }
        }

        // Check for the replacement in the CSV replacements.
        if (StringUtil.ReplaceExactMatch(GetDomainReplacementsTable(configuration), ref address)) // They gave us a csv file, so use it.
        {
            return;
        }
        
        // With DomainReplacementsFromCsvOnly, only exact matches from the configured pairs are
        // tried, and suffix rewriting never happens.
        if (configuration.DomainReplacementsFromCsvOnly)
        {
            StringUtil.ReplaceExactMatch(configuration.DomainReplacements, ref address);
            return;
        }

        // Check for source domains to parse.
        bool changeFoundFromEndsWith = false;
        if (configuration.ReplaceDomainAddresses && StringUtil.IsValidEmail(address))
        {
            bool wellFormed;
            // If the address is not well formed, the domain test is skipped and only the
            // exact-address set can match.
            var emailDomain = StringUtil.GetEmailDomainPart(address, out wellFormed);
            if ((wellFormed && SourceDomains.Contains(emailDomain)) || 
                SourceEmailAddresses.Contains(address))
            {
                changeFoundFromEndsWith = StringUtil.ReplaceUserStrings(getUserReplacementsTable(configuration), ref address);
            }
        }

        // Both this check and the next one return whenever the behaviour is LeaveOriginal, so
        // ReplaceEndStrings is reached only under another NonMatchedAddressReplacementBehaviour.
        if (_domainReplacementsTable != null 
            && _domainReplacementsTable.Count > 0 
            && configuration.ReplaceDomainAddresses 
            && StringUtil.IsValidEmail(address)
            && !changeFoundFromEndsWith 
            && configuration.NonMatchedAddressReplacementBehaviour == NonMatchedAddressReplacementBehaviour.LeaveOriginal)
        {
            return;
        }

        // Leave the original as is if the above return would not be executed due to the nature of this
        // test.
        if (configuration.NonMatchedAddressReplacementBehaviour == NonMatchedAddressReplacementBehaviour.LeaveOriginal)
        {
            return;
        }

        // Falls back to rewriting the end of the address with the configured DomainReplacements
        // pairs.
        StringUtil.ReplaceEndStrings(configuration.DomainReplacements, ref address);
    }

    /// <summary>
    /// originalAddress is the ACL string after CSV replacement. "new.com:anyone" gives address
    /// "new.com" and Scope "anyone" with WithLink unchanged. "new.com:anyonewithlink" or
    /// "new.com:domain" sets Scope to that suffix and WithLink to false. Any other suffix leaves
    /// Scope "domain". A string with no colon becomes the address as is, with Scope "domain" and
    /// WithLink false. The suffix comparisons are case-sensitive.
    /// </summary>
    private static void setAclItemValues(string originalAddress, ref string address, ref AclItem aclItem)
    {
        // Domain and user replaced, but we also need to check for things to tweak on the ACL.
        address = originalAddress;

        // Check for one the hard/weird ones for anyone and anyone with link.
        aclItem.Scope = "domain"; // Almost always replace to domain.
        int index = address.IndexOf(":");
        if (index != -1)
        {
            address = originalAddress.Substring(0, index);
            string type = originalAddress.Substring(index + 1);
            if ("anyonewithlink".Equals(type) || type.Equals("domain"))
            {
                aclItem.WithLink = false;
                aclItem.Scope = type;
                return;
            }

            if ("anyone".Equals(type))
            {
                aclItem.Scope = type;
                return;
            }
        }
        else
        {
            aclItem.WithLink = false;
        }
    }

    /// <summary>
    /// Seeds the source sets only on the first call after startup or ClearCache. It adds the
    /// non-blank names from DomainReplacements, the Google export domain for Google platforms,
    /// ExportDomain for cloud storage exports, and each user ExportName that is a valid email.
    /// </summary>
    private static void setDomainReplacementsFromConfiguration(Configuration configuration)
    {
        lock (_synchObject)
        {
            if (_setConfiguration == false)
            {
                // Add the replacement values to source domain if they are present.
                SourceDomains.UnionWith(configuration.DomainReplacements
                    .Where(o => !string.IsNullOrWhiteSpace(o.Name)).Select(o => o.Name));

                // Add the source domain, in case there is users with odd addresses that need to be replaced.
                if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration
                    || configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
                {
                    SourceDomains.Add(configuration.GoogleExportDomain);
                }

                if (PlatformHelper.IsCloudStorageExport(configuration.MigrationPlatform))
                {
                    SourceDomains.Add(configuration.ExportDomain);
                }
                
                    // Although weird, we could migrate two separate tenants from the same domain, which means
                    // we should add addresses as well when export email possible.
                    foreach (var user in configuration.UserConfigurations
                                 .Where(c => StringUtil.IsValidEmail(c.ExportName)))
                    {
                        SourceEmailAddresses.Add(user.ExportName);
                    }
                    _setConfiguration = true;
            }
        }
    }

    /// <summary>
    /// Built once and cached. Entries with a null ExportName and TeamDrive entries are skipped.
    /// When export names repeat, ignoring case, the first one wins, so a later duplicate is never
    /// added and Add cannot throw for it.
    /// </summary>
    private static Dictionary<string, string> getUserReplacementsTable(Configuration configuration)
    {
        lock (_synchObject)
        {
            if (_userReplacementsTable != null)
            {
                return _userReplacementsTable;
            }

            try
            {
                _userReplacementsTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var o in configuration.UserConfigurations)
                {
                    if (o.ExportName != null && !_userReplacementsTable.ContainsKey(o.ExportName)
                                                && o.ExportObjectType != UserType.TeamDrive)
                    {
                        _userReplacementsTable.Add(o.ExportName, o.ImportName);
                    }
                }

                return _userReplacementsTable;
            }
            catch (Exception exc)
            {
                throw new Exception(string.Format("Exception loading user replacements table: {0}", exc.Message));
            }
        }
    }
}
