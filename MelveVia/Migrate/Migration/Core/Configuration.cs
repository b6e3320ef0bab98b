/*
 * Holds migration settings as properties over private fields, tagged with attributes that group
 * them by platform and mark how they are reported, encrypted or persisted, and derives a few
 * values from them. ImportBucket and ImportDomain pick a setting by comparing bnq with
 * MigrationPlatformImport values, while ExportDomain picks one by MigrationPlatform. The lookups
 * by import name, object reference and export name each build a lowercase-keyed dictionary from
 * UserConfigurations on first use and answer from it afterwards, so the list should be complete
 * before the first lookup. LocateUserFromExportName reads ExportDomain for its fallback, and the
 * Exchange Web Services credential and authentication getters replace stored values depending on
 * MigrationPlatformImport.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
	/// <summary>
	/// Defines the <see cref="Configuration" />
	/// </summary>
	public partial class Configuration
    {
        /// <summary>
        /// An empty string means bnq is none of the three storage platforms. When bnq does match
        /// one, that platform's name setting is returned unchanged, so a null or empty setting
        /// comes back as null or empty.
        /// </summary>
        public string ImportBucket
        {
            get
            {
                if (bnq == MigrationPlatformImport.AzureStorage)
                {
                    return this.AzureStorageContainerNameImport;
                }

                if (bnq == MigrationPlatformImport.GoogleCloudStorage)
                {
                    return this.GoogleCloudStorageBucketNameImport;
                }

                if (bnq == MigrationPlatformImport.AmazonStorage)
                {
                    return this.AmazonStorageBucketNameImport;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins: the Google and Exchange Web Services
        /// helper tests come before the three storage comparisons, so if a helper accepted a
        /// storage value, its domain setting would be returned rather than the storage one.
        /// Anything unmatched returns an empty string.
        /// </summary>
        public string ImportDomain
        {
            get
            {
                if (PlatformVersionHelper.IsGoogleImportPlatform(bnq))
                {
                    return this.GMailDomain;
                }

                if (PlatformVersionHelper.IsExchangeWSImportPlatform(bnq))
                {
                    return this.ExchangeWsDomainName;
                }

                if (bnq == MigrationPlatformImport.AzureStorage)
                {
                    return this.AzureStorageDomainNameImport;
                }

                if (bnq == MigrationPlatformImport.GoogleCloudStorage)
                {
                    return this.GoogleCloudStorageDomainNameImport;
                }

                if (bnq == MigrationPlatformImport.AmazonStorage)
                {
                    return this.AmazonStorageDomainNameImport;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// GoogleAppsMigration and the platforms accepted by IsExchangeWSExportPlatform are
        /// resolved before the switch. The fallback is not empty: an unlisted platform returns the
        /// text of Messages.NotSupportedExportDomain, and any caller that compares domains compares
        /// against that text.
        /// </summary>
        public string ExportDomain
        {
            get
            {
                if (this.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration)
                {
                    return this.GoogleExportDomain;
                }

                if (PlatformVersionHelper.IsExchangeWSExportPlatform(this.MigrationPlatform))
                {
                    return this.ExchangeWsDomainNameExport;
                }

                switch (this.MigrationPlatform)
                {
                    case MigrationPlatformExport.Imap:
                        return this.ImapServerAddress;
                    case MigrationPlatformExport.Zimbra:
                        // ZimbraDomain wins unless it is null or empty, in which case the server
                        // address is used; for example ZimbraDomain "" with ZimbraServerAddress
                        // "srv1" returns "srv1".
                        return string.IsNullOrEmpty(this.ZimbraDomain) ? this.ZimbraServerAddress : this.ZimbraDomain;
                    case MigrationPlatformExport.Pst:
                    case MigrationPlatformExport.FileSystem:
                    case MigrationPlatformExport.Box:
                    case MigrationPlatformExport.Dropbox:
                    case MigrationPlatformExport.MailArchive:
                        // These platforms have no domain setting of their own, so the enum value's
                        // description, read through EnumNameConverter.GetDescription, is returned
                        // in its place.
                        return EnumNameConverter.GetDescription(typeof(MigrationPlatformExport), this.MigrationPlatform);
                    case MigrationPlatformExport.SharePoint2013:
                    case MigrationPlatformExport.SharePoint2016:
                    case MigrationPlatformExport.SharePoint2019:
                        return this.SharePointOnPremiseDomainNameExport;
                    case MigrationPlatformExport.AzureStorage:
                        return this.AzureStorageDomainNameExport;
                    case MigrationPlatformExport.GoogleCloudStorage:
                    case MigrationPlatformExport.GoogleTakeout:
                    case MigrationPlatformExport.BackupGoogleCloudStorage:
                        return this.GoogleCloudStorageDomainNameExport;
                    case MigrationPlatformExport.AmazonStorage:
                    case MigrationPlatformExport.BackupAmazonStorage:
                        return this.AmazonStorageDomainNameExport;
                    case MigrationPlatformExport.GoogleVault:
                        return this.GoogleExportDomain;
                    case MigrationPlatformExport.DummyPlatform:
                        return Messages.DummyDomainExport;
                    default:
                        return Messages.NotSupportedExportDomain;
                }
            }
        }

        /// <summary>
        /// Scans the list returned by ResolveUserConfigurations(UserConfigurations, true) and
        /// returns the first entry whose ImportName equals user with the default case-sensitive
        /// ordinal string.Equals and whose ProcessUser is set. Unlike the dictionary lookups below,
        /// nothing is cached and case matters, so "Bob" does not find "bob". user must not be null,
        /// since user.Equals is called on it, and null is returned when nothing matches.
        /// </summary>
        public UserConfiguration LocateProcessingUser(string user)
        {
            foreach (UserConfiguration userConfiguration in ResolveUserConfigurations(UserConfigurations, true))
            {
                if (user.Equals(userConfiguration.ImportName) && userConfiguration.ProcessUser)
                {
                    // ObjectType is rewritten from PublicFolder to Group on the instance being
                    // returned, so any other holder of that same instance also sees Group from
                    // then on.
                    if (userConfiguration.ObjectType.Equals(UserType.PublicFolder))
                    {
                        userConfiguration.ObjectType = UserType.Group;
                    }

                    return userConfiguration;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches userId against ImportName regardless of case, because both sides are lowercased
        /// with ToLowerInvariant. A null userId returns null before the index is built, and entries
        /// with a null or empty ImportName can never be found here.
        /// </summary>
        public UserConfiguration LocateUserFromUserId(string userId)
        {
            if (userId == null)
            {
                return null;
            }

            // The index is built once, on the first call, and cached in _usersByImportName. Users added to or
            // removed from UserConfigurations after that are not seen until _usersByImportName is reset to null.
            if (this._usersByImportName == null)
            {
                this._usersByImportName = new Dictionary<string, UserConfiguration>(this.UserConfigurations.Count);
                // Sorting by ExportName decides which entry wins when several share an ImportName
                // up to case, because only the first one added is kept. For example, ImportName
                // "Ann" with ExportName "zed" and ImportName "ann" with ExportName "bob": "bob"
                // sorts first, so the key "ann" maps to that entry.
                foreach (UserConfiguration userConfiguration in this.UserConfigurations.OrderBy(c => c.ExportName))
                {
                    if (string.IsNullOrEmpty(userConfiguration.ImportName))
                    {
                        continue;
                    }

                    if (!this._usersByImportName.ContainsKey(userConfiguration.ImportName.ToLowerInvariant()))
                    {
                        this._usersByImportName[userConfiguration.ImportName.ToLowerInvariant()] = userConfiguration;
                    }
                }
            }

            if (this._usersByImportName.ContainsKey(userId.ToLowerInvariant()))
            {
                return this._usersByImportName[userId.ToLowerInvariant()];
            }

            return null;
        }

        /// <summary>
        /// An entry's ObjectRef may list several references separated by ';', and each becomes its
        /// own key, so one user can be reached through any of them. When useEmailNamePart is true
        /// and the full value misses, whatever StringUtil.GetEmailNamePart returns for the
        /// lowercased input is tried as a second key.
        /// </summary>
        public UserConfiguration LocateUserFromObjectRef(string userObjectRef, bool useEmailNamePart = false)
        {
            if (userObjectRef == null)
            {
                return null;
            }

            // Built lazily and cached in _usersByObjectRef, like _usersByImportName. Later changes to UserConfigurations are
            // not picked up while _usersByObjectRef is non-null.
            if (this._usersByObjectRef == null)
            {
                this._usersByObjectRef = new Dictionary<string, UserConfiguration>(this.UserConfigurations.Count);
                foreach (UserConfiguration userConfiguration in UserConfigurations)
                {
                    if (string.IsNullOrEmpty(userConfiguration.ObjectRef))
                    {
                        continue;
                    }

                    // Empty pieces are dropped but pieces are not trimmed, so "a;;b" yields keys
                    // "a" and "b", while "a; b" yields "a" and " b". A reference already claimed
                    // by an earlier entry in list order is not overwritten.
                    foreach (string ojectRef in userConfiguration.ObjectRef.Split(new [] {';'}, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!this._usersByObjectRef.ContainsKey(ojectRef.ToLowerInvariant()))
                        {
                            this._usersByObjectRef.Add(ojectRef.ToLowerInvariant(), userConfiguration);
                        }
                    }
                }
            }

            // Lowercasing the input once here means the direct lookup and the name-part fallback
            // both use the same form as the lowercased keys.
            userObjectRef = userObjectRef.ToLowerInvariant();
            if (this._usersByObjectRef.ContainsKey(userObjectRef))
            {
                return this._usersByObjectRef[userObjectRef];
            }

            if (useEmailNamePart)
            {
                string trimmedEmail = StringUtil.GetEmailNamePart(userObjectRef);
                if (this._usersByObjectRef.ContainsKey(trimmedEmail))
                {
                    return this._usersByObjectRef[trimmedEmail];
                }
            }

            return null;
        }

        /// <summary>
        /// Tries the export name as given first. Only on a miss, and only when
        /// StringUtil.GetEmailDomainPart reports an email address whose domain equals ExportDomain
        /// ignoring case, does it retry with the name part. This lets an entry whose ExportName
        /// holds only the name part be found by a full address in the export domain, while an
        /// address in another domain is never stripped.
        /// </summary>
        public UserConfiguration LocateUserFromExportName(string userExportName)
        {
            UserConfiguration user = GetUser(userExportName);
            if (user == null)
            {
                bool exportNameIsEmail;
                string emailDomain = StringUtil.GetEmailDomainPart(userExportName, out exportNameIsEmail);
                if (exportNameIsEmail)
                {
                    // ExportDomain is recomputed on every call from MigrationPlatform, so the
                    // fallback follows whatever export platform is current at the time of the
                    // lookup.
                    if (this.ExportDomain.Equals(emailDomain, StringComparison.OrdinalIgnoreCase))
                    {
                        user = GetUser(StringUtil.GetEmailNamePart(userExportName));
                    }
                }
            }

            return user;
        }

        /// <summary>
        /// Case-insensitive lookup by ExportName used twice by LocateUserFromExportName. A null
        /// input returns null without building the index.
        /// </summary>
        private UserConfiguration GetUser(string userExportName)
        {
            if (userExportName == null)
            {
                return null;
            }

            // Built lazily and cached in _usersByExportName. Entries with an empty ExportName are skipped, and on
            // duplicate export names, differing only in case, the first user in list order is
            // kept.
            if (this._usersByExportName == null)
            {
                this._usersByExportName = new Dictionary<string, UserConfiguration>(this.UserConfigurations.Count);
                foreach (UserConfiguration userConfiguration in UserConfigurations)
                {
                    if (string.IsNullOrEmpty(userConfiguration.ExportName))
                    {
                        continue;
                    }

                    if (!this._usersByExportName.ContainsKey(userConfiguration.ExportName.ToLowerInvariant()))
                    {
                        this._usersByExportName.Add(userConfiguration.ExportName.ToLowerInvariant(), userConfiguration);
                    }
                }
            }

            if (this._usersByExportName.ContainsKey(userExportName.ToLowerInvariant()))
            {
                return this._usersByExportName[userExportName.ToLowerInvariant()];
            }

            return null;
        }

		/// <summary>
		/// Reads UseHybridDb directly, so the two properties always report the same value and there
		/// is nothing to keep in step.
		/// </summary>
		public bool UsesNonLocalDb
		{
			get
			{
				return this.UseHybridDb;
			}
		}

		/// <summary>
		/// Internal factory that passes false to the Configuration constructor that takes a bool.
		/// Whatever that flag controls is handled inside that constructor.
		/// </summary>
		internal static Configuration Create()
        {
            return new Configuration(false);
        }
	}

	public partial class Configuration
	{
		/// <summary>
		/// Setting a new list does not clear _usersByImportName, _usersByObjectRef or _usersByExportName. Indexes built from the old list keep
		/// answering lookups.
		/// </summary>
		public List<UserConfiguration> UserConfigurations
		{
			get
			{
				return this._userConfigurations;
			}
			set
			{
				this._userConfigurations = value;
			}
		}

        /// <summary>
        /// The three dictionary lookups read only UserConfigurations, so an entry placed only in
        /// this list is not found by LocateUserFromUserId, LocateUserFromObjectRef or
        /// LocateUserFromExportName.
        /// </summary>
        public List<UserConfiguration> NoneMigratingUserConfigurations
        {
            get
            {
                return _noneMigratingUserConfigurations;
            }

            set
            {
                _noneMigratingUserConfigurations = value;
            }
        }

		[GMailSetting]
		[ReportingLayout("Migration Base URL 1.0", "Destination Platform Server Settings", 76.1f)]
		public string GmailBaseMailUrl
		{
			get
			{
				return this._gmailBaseMailUrl;
			}
			
			set
			{
				this._gmailBaseMailUrl = value;
			}
		}

		[GMailSetting]
		[ReportingLayout("Migration Base URL 2.0", "Destination Platform Server Settings", 76.2f)]
		public string GmailBaseMailUrl2
		{
			get
			{
				return this._gmailBaseMailUrl2;
			}
			
			set
			{
				this._gmailBaseMailUrl2 = value;
			}
		}

		[GMailSetting(Sanitize = true)]
		[ReportingLayout("Admin Email", "Destination Platform Server Settings", 76)]
		public string GMailAdminName
		{
			[DebuggerStepThrough]
			get
			{
				return this._gmailAdminName;
			}
			
			[DebuggerStepThrough]
			set
			{
				this._gmailAdminName = value;
			}
		}

		[GMailSetting(Sanitize = true)]
		[ReportingLayout("Test User Email", "Destination Platform Server Settings", 76.3f)]
		public string GMailTestName
		{
			[DebuggerStepThrough]
			get
			{
				return this._gmailTestName;
			}
			
			[DebuggerStepThrough]
			set
			{
				this._gmailTestName = value;
			}
		}

		/// <summary>
		/// ImportDomain returns this value whenever PlatformVersionHelper.IsGoogleImportPlatform
		/// accepts bnq.
		/// </summary>
		[GMailSetting]
		[ReportingLayout("Domain Name", "Destination Platform Server Settings", 75)]
		public string GMailDomain
		{
			[DebuggerStepThrough]
			get
			{
				return this._gmailDomain;
			}
			
			[DebuggerStepThrough]
			set
			{
				this._gmailDomain = value;
			}
		}

		[GMailSetting]
		[ReportingLayout("Import Google Certificate Path", "Destination Platform Server Settings", 76.4f)]
		[PersistedFile]
		public string ImportGoogleCertificatePath
		{
			get
			{
				return this._importGoogleCertificatePath;
			}
			
			set
			{
				this._importGoogleCertificatePath = value;
			}
		}

		[GMailSetting]
		[ReportingLayout("Import Google JSON Path", "Destination Platform Server Settings", 76.4f)]
		[PersistedFile]
		public string ImportGoogleJsonPath
		{
			get
			{
				return this._importGoogleJsonPath;
			}
			
			set
			{
				this._importGoogleJsonPath = value;
			}
		}

		[GMailSetting(Sanitize = true)]
		[ReportingLayout("Google Service Account Email Address", "Destination Platform Server Settings", 76.5f)]
		public string ImportGoogleServiceAccountEmail
		{
			get
			{
				return this._importGoogleServiceAccountEmail;
			}
			
			set
			{
				this._importGoogleServiceAccountEmail = value;
			}
		}

		#region GoogleImportAuthenticationMethod

		[GMailSetting]
		[ReportingLayout("Google key authentication method", "Source Platform Server Settings", 100.1f)]
		public GoogleAuthenticationMethod GoogleImportAuthenticationMethod
		{
			get
			{
				return this._googleImportAuthenticationMethod;
			}
			
			set
			{
				this._googleImportAuthenticationMethod = value;
			}
		}
		#endregion

		[Common.MigrationReadiness.MigrationReadiness("Settings_GMailTimeout", "Settings_Prefix_Timeout")]
		[GMailSetting]
		[ReportingLayout("Timeout", "Destination Platform Server Settings", 77)]
		public int GMailTimeout
		{
			[DebuggerStepThrough]
			get
			{
				return this._gmailTimeout;
			}

			[DebuggerStepThrough]
			set
			{
				// An int can never exceed int.MaxValue, so only inputs below -1 are replaced: -5
				// becomes int.MaxValue, while -1, 0 and 30000 are stored unchanged.
				this._gmailTimeout = value > int.MaxValue || value < -1 ? int.MaxValue : value;
			}
		}

		/// <summary>
		/// Unlike GMailTimeout, the batch count and the retry counts below are stored without any
		/// range check, so zero or negative values are kept as given.
		/// </summary>
		[Common.MigrationReadiness.MigrationReadiness("Settings_GMailMaxBatchCount", "Settings_Prefix_Timeout")]
		[GMailSetting]
		[ReportingLayout("Maximum Batch Count", "Destination Platform Server Settings", 79)]
		public int GMailMaxBatchCount
		{
			[DebuggerStepThrough]
			get
			{
				return this._gmailMaxBatchCount;
			}
			
			[DebuggerStepThrough]
			set
			{
				this._gmailMaxBatchCount = value;
			}
		}

		[Common.MigrationReadiness.MigrationReadiness("Settings_GMailRetryCount", "Settings_Prefix_Timeout")]
		[GMailSetting]
		[ReportingLayout("Retry Count", "Destination Platform Server Settings", 80)]
		public int GMailRetryCount
		{
			[DebuggerStepThrough]
			get
			{
				return this._gmailRetryCount;
			}
			
			[DebuggerStepThrough]
			set
			{
				this._gmailRetryCount = value;
			}
		}

		[GMailSetting]
		[ReportingLayout("Lock Retry Count", "Destination Platform Server Settings", 80.5f)]
		public int GMailLockRetryCount
		{
			[DebuggerStepThrough]
			get
			{
				return this._gmailLockRetryCount;
			}
			
			[DebuggerStepThrough]
			set
			{
				this._gmailLockRetryCount = value;
			}
		}

		[GMailSetting]
		[ReportingLayout("Gzip Transfers", "Destination Platform Server Settings", 81)]
		public bool GMailUseGzip
		{
			[DebuggerStepThrough]
			get
			{
				return this._gmailUseGzip;
			}
			
			[DebuggerStepThrough]
			set
			{
				this._gmailUseGzip = value;
			}
		}

		#region GoogleExportAuthenticationMethod

		[GMailSetting]
		[ReportingLayout("Google key authentication method", "Source Platform Server Settings", 100.1f)]
		public GoogleAuthenticationMethod GoogleExportAuthenticationMethod
		{
			get
			{
				return this._googleExportAuthenticationMethod;
			}
			
			set
			{
				this._googleExportAuthenticationMethod = value;
			}
		}
		#endregion

		[GMailSetting]
		[ReportingLayout("Private Key Path", "Source Platform Server Settings", 100.1f)]
		[PersistedFile]
		public string ExportGoogleCertificatePath
		{
			get
			{
				return this._exportGoogleCertificatePath;
			}
			
			set
			{
				this._exportGoogleCertificatePath = value;
			}
		}

		[GMailSetting]
		[ReportingLayout("Json Key Path", "Source Platform Server Settings", 100.1f)]
		[PersistedFile]
		public string ExportGoogleJsonPath
		{
			get
			{
				return this._exportGoogleJsonPath;
			}
			
			set
			{
				this._exportGoogleJsonPath = value;
			}
		}

		[GMailSetting(Sanitize = true)]
		[ReportingLayout("Service Account Email Address", "Source Platform Server Settings", 100.2f)]
		public string ExportGoogleServiceAccountEmail
		{
			get
			{
				return this._exportGoogleServiceAccountEmail;
			}
			
			set
			{
				this._exportGoogleServiceAccountEmail = value;
			}
		}

		/// <summary>
		/// Carries a GMailSetting attribute but no ReportingLayout, unlike every other GMailSetting
		/// property in this class.
		/// </summary>
		[GMailSetting]
		public int GoogleMaxRetryAfterSleepTime
		{
			get
			{
				return this._googleMaxRetryAfterSleepTime;
			}
			
			set
			{
				this._googleMaxRetryAfterSleepTime = value;
			}
		}

		/// <summary>
		/// The ExchangeSetting group that starts here is reported under the source section, while
		/// the ExchangeWsSetting group further down is reported under the destination section.
		/// </summary>
		[ExchangeSetting(Sanitize = true)]
		[ReportingLayout("Exchange Server Address", "Source Platform Server Settings", 23)]
		public string ExchangeServerAddress
		{
			[DebuggerStepThrough]
			get
			{
				return this._exchangeServerAddress;
			}
			
			[DebuggerStepThrough]
			set
			{
				this._exchangeServerAddress = value;
			}
		}

		[ExchangeSetting(Sanitize = true)]
		[ReportingLayout("Exchange Server Username", "Source Platform Server Settings", 24)]
		public string ExchangeUsername
		{
			[DebuggerStepThrough]
			get
			{
				return this._exchangeUsername;
			}
			
			[DebuggerStepThrough]
			set
			{
				this._exchangeUsername = value;
			}
		}

		/// <summary>
		/// Flagged Encrypt = true. Like the other Encrypt-flagged secrets except
		/// MicrosoftGraphPfxCertificatePassword, it carries no ReportingLayout attribute.
		/// </summary>
		[ExchangeSetting(Encrypt = true, Sanitize = true)]
		public string ExchangePassword
		{
			[DebuggerStepThrough]
			get
			{
				return this._exchangePassword;
			}
			
			[DebuggerStepThrough]
			set
			{
				this._exchangePassword = value;
			}
		}

		[ExchangeSetting]
		[ReportingLayout("Connection Protocol", "Source Platform Server Settings", 26)]
		public ConnectionProtocol ConnectionProtocol
		{
			get
			{
				return this._connectionProtocol;
			}
			
			set
			{
				this._connectionProtocol = value;
			}
		}

		[GoogleExportSetting(Sanitize = true)]
		[ReportingLayout("Admin Email", "Source Platform Server Settings", 75)]
		public string GoogleExportAdminName
		{
			get
			{
				return this._googleExportAdminName;
			}
			
			set
			{
				this._googleExportAdminName = value;
			}
		}

		[GoogleExportSetting(Sanitize = true)]
		[ReportingLayout("Test User Email", "Source Platform Server Settings", 75.1f)]
		public string GoogleExportTestName
		{
			get
			{
				return this._googleExportTestName;
			}
			
			set
			{
				this._googleExportTestName = value;
			}
		}

		/// <summary>
		/// ExportDomain returns this value for both GoogleAppsMigration and GoogleVault, so
		/// changing it also changes which email domain LocateUserFromExportName strips for those
		/// platforms.
		/// </summary>
		[GoogleExportSetting]
		[ReportingLayout("Domain Name", "Source Platform Server Settings", 74)]
		public string GoogleExportDomain
		{
			get
			{
				return this._googleExportDomain;
			}
			
			set
			{
				this._googleExportDomain = value;
			}
		}

		/// <summary>
		/// The flag and the two request limits below are stored independently, and their setters
		/// apply no range check, so a limit of zero or below is kept as given.
		/// </summary>
		[GoogleExportSetting]
		[ReportingLayout("Enable Gmail discovery throttling", "Source Platform Server Settings", 74)]
		public bool GmailDiscoveryThrottleEnabled
		{
			get
			{
				return this._gmailDiscoveryThrottleEnabled;
			}
			
			set
			{
				this._gmailDiscoveryThrottleEnabled = value;
			}
		}

		[GoogleExportSetting]
		[ReportingLayout("Gmail discovery request per second limit", "Source Platform Server Settings", 74)]
		public int GmailDiscoveryRequestPerSecondLimit
		{
			get
			{
				return this._gmailDiscoveryRequestPerSecondLimit;
			}
			
			set
			{
				this._gmailDiscoveryRequestPerSecondLimit = value;
			}
		}

		[GoogleExportSetting]
		[ReportingLayout("Gmail discovery request per 100 seconds limit", "Source Platform Server Settings", 74)]
		public int GmailDiscoveryRequestPerHundredSecondsLimit
		{
			get
			{
				return this._gmailDiscoveryRequestPerHundredSecondsLimit;
			}
			
			set
			{
				this._gmailDiscoveryRequestPerHundredSecondsLimit = value;
			}
		}

		#region Office365PlanOption

		[ExchangeWsSetting]
		public O365Plan Office365PlanOption
		{
			get
			{
				return this._office365PlanOption;
			}
			
			set
			{
				this._office365PlanOption = value;
			}
		}
		#endregion

		#region ExchangeWsRequestVersion

		[Common.MigrationReadiness.MigrationReadiness("Settings_ExchangeWsRequestVersion", "Settings_Prefix_Authentication")]
		[ExchangeWsSetting]
		public Common.ExchangeVersion ExchangeWsRequestVersion
		{
			get
			{
				return this._exchangeWsRequestVersion;
			}
			
			set
			{
				this._exchangeWsRequestVersion = value;
			}
		}
		#endregion
		[ExchangeWsSetting(Sanitize = true)]
		[ReportingLayout("Auto Discovery URL", "Destination Platform Server Settings", 90)]
		public string ExchangeWsAutoDiscoveryUrl
		{
			get
			{
				return this._exchangeWsAutoDiscoveryUrl;
			}
			
			set
			{
				this._exchangeWsAutoDiscoveryUrl = value;
			}
		}

		[ExchangeWsSetting(Sanitize = true)]
		[ReportingLayout("Admin Name", "Destination Platform Server Settings", 87)]
		public string ExchangeWsAdminName
		{
			get
			{
				return this._exchangeWsAdminName;
			}
			
			set
			{
				this._exchangeWsAdminName = value;
			}
		}

		[ExchangeWsSetting(Encrypt = true, Sanitize = true)]
		public string ExchangeWsAdminPassword
		{
			get
			{
				return this._exchangeWsAdminPassword;
			}
			
			set
			{
				this._exchangeWsAdminPassword = value;
			}
		}

		/// <summary>
		/// ImportDomain returns this value for platforms accepted by IsExchangeWSImportPlatform.
		/// Exports read ExchangeWsDomainNameExport instead.
		/// </summary>
		[ExchangeWsSetting]
		[ReportingLayout("Domain Name", "Destination Platform Server Settings", 86)]
		public string ExchangeWsDomainName
		{
			get
			{
				return this._exchangeWsDomainName;
			}
			
			set
			{
				this._exchangeWsDomainName = value;
			}
		}

		#region MicrosoftGraphClientId

		/// <summary>
		/// Two separate client IDs are kept, one labelled for application permissions and this one
		/// alongside a delegated-permissions variant, and both use the
		/// Settings_MicrosoftGraphClientId readiness key.
		/// </summary>
		[Common.MigrationReadiness.MigrationReadiness("Settings_MicrosoftGraphClientId", "Settings_Prefix_Office_Groups")]
		[ExchangeWsSetting]
		[ReportingLayout("Application Permissions. Application (client) ID", "Destination Platform Server Settings", 86)]
		[ExcludeFromChangeCapture]
		public string MicrosoftGraphClientId
		{
			get
			{
				return this._microsoftGraphClientId;
			}
			
			set
			{
				this._microsoftGraphClientId = value;
			}
		}
		#endregion

		#region MicrosoftGraphClientIdDelegated

		[Common.MigrationReadiness.MigrationReadiness("Settings_MicrosoftGraphClientId", "Settings_Prefix_Office_Groups")]
		[ExchangeWsSetting]
		[ReportingLayout("Delegated Permissions. Application (client) ID", "Destination Platform Server Settings", 86)]
		[ExcludeFromChangeCapture]
		public string MicrosoftGraphClientIdDelegated
		{
			get
			{
				return this._microsoftGraphClientIdDelegated;
			}
			
			set
			{
				this._microsoftGraphClientIdDelegated = value;
			}
		}
		#endregion

		[ExchangeWsSetting(Encrypt = true, Sanitize = true)]
		public string MicrosoftGraphClientSecret
		{
			get
			{
				return this._microsoftGraphClientSecret;
			}
			
			set
			{
				this._microsoftGraphClientSecret = value;
			}
		}

		#region SharePointDefaultDocumentLibraryName

		[Common.MigrationReadiness.MigrationReadiness("Settings_SharePointDefaultDocumentLibraryName", "Settings_Prefix_Office_Groups")]
		[ExchangeWsSetting]
		[ReportingLayout("Default SharePoint Document Library Name", "Destination Platform Migration Settings", 86)]
		public string SharePointDefaultDocumentLibraryName
		{
			get
			{
				return this._sharePointDefaultDocumentLibraryName;
			}
			
			set
			{
				this._sharePointDefaultDocumentLibraryName = value;
			}
		}
		#endregion

		#region Office365GroupDocumentLibraryName

		[Common.MigrationReadiness.MigrationReadiness("Settings_Office365GroupDocumentLibraryName", "Settings_Prefix_Office_Groups")]
		[ExchangeWsSetting]
		[ReportingLayout("Channel Message Library Name", "Destination Platform Migration Settings", 86)]
		public string Office365GroupDocumentLibraryName
		{
			get
			{
				return this._office365GroupDocumentLibraryName;
			}
			
			set
			{
				this._office365GroupDocumentLibraryName = value;
			}
		}
		#endregion

		[ExchangeWsSetting(Sanitize = true)]
		[ReportingLayout("PFX Certificate Path", "Destination Platform Server Settings", 86)]
		[PersistedFile]
		public string MicrosoftGraphPfxCertificatePath
		{
			get
			{
				return this._microsoftGraphPfxCertificatePath;
			}
			
			set
			{
				this._microsoftGraphPfxCertificatePath = value;
			}
		}

		[ExchangeWsSetting(Encrypt = true, Sanitize = true)]
		[ReportingLayout("PFX Certificate Password", "Destination Platform Server Settings", 86)]
		public string MicrosoftGraphPfxCertificatePassword
		{
			get
			{
				return this._microsoftGraphPfxCertificatePassword;
			}
			
			set
			{
				this._microsoftGraphPfxCertificatePassword = value;
			}
		}

		[ExchangeWsSetting]
		[ReportingLayout("Microsoft 365 Group Email", "Destination Platform Server Settings", 86)]
		[ExcludeFromChangeCapture]
		public string Office365GroupEmail
		{
			get
			{
				return this._office365GroupEmail;
			}
			
			set
			{
				this._office365GroupEmail = value;
			}
		}

		/// <summary>
		/// The Graph page size, timeout and retry count are plain stored ints with no clamping in
		/// their setters.
		/// </summary>
		[Common.MigrationReadiness.MigrationReadiness("Settings_MicrosoftGraphPageSize", "Settings_Prefix_Office_Groups")]
		[ExchangeWsSetting]
		[ReportingLayout("Maximum Results Per Request", "Destination Platform Server Settings", 86)]
		public int MicrosoftGraphPageSize
		{
			get
			{
				return this._microsoftGraphPageSize;
			}
			
			set
			{
				this._microsoftGraphPageSize = value;
			}
		}

		[Common.MigrationReadiness.MigrationReadiness("Settings_MicrosoftGraphTimeout", "Settings_Prefix_Office_Groups")]
		[ExchangeWsSetting]
		[ReportingLayout("Timeout", "Destination Platform Server Settings", 86)]
		public int MicrosoftGraphTimeout
		{
			get
			{
				return this._microsoftGraphTimeout;
			}
			
			set
			{
				this._microsoftGraphTimeout = value;
			}
		}

		[Common.MigrationReadiness.MigrationReadiness("Settings_MicrosoftGraphRetryCount", "Settings_Prefix_Office_Groups")]
		[ExchangeWsSetting]
		[ReportingLayout("Retry Count", "Destination Platform Server Settings", 86)]
		public int MicrosoftGraphRetryCount
		{
			get
			{
				return this._microsoftGraphRetryCount;
			}
			
			set
			{
				this._microsoftGraphRetryCount = value;
			}
		}

		[ExchangeWsSetting(Sanitize = true)]
		[ReportingLayout("Exchange Test UserName", "Destination Platform Server Settings", 86.1f)]
		public string ExchangeWsTestUserName
		{
			get
			{
				return this._exchangeWsTestUserName;
			}
			
			set
			{
				this._exchangeWsTestUserName = value;
			}
		}

		[ExchangeWsSetting]
		[ReportingLayout("Retry Count", "Destination Platform Server Settings", 95)]
		public int ExchangeWsRetryCount
		{
			get
			{
				return this._exchangeWsRetryCount;
			}
			
			set
			{
				this._exchangeWsRetryCount = value;
			}
		}

		/// <summary>
		/// Stored as a long, unlike ExchangeWsTimeout and the other timeouts here, and the setter
		/// applies no range check.
		/// </summary>
		[Common.MigrationReadiness.MigrationReadiness("Settings_ExchangeWsMaxWaitTime", "Settings_Prefix_Transfer")]
		[ExchangeWsSetting]
		[ReportingLayout("Max Wait Time", "Destination Platform Server Settings", 95.1f)]
		public long ExchangeWsMaxWaitTime
		{
			get
			{
				return this._exchangeWsMaxWaitTime;
			}
			
			set
			{
				this._exchangeWsMaxWaitTime = value;
			}
		}

		[Common.MigrationReadiness.MigrationReadiness("Settings_ExchangeWsTimeout", "Settings_Prefix_Transfer")]
		[ExchangeWsSetting]
		[ReportingLayout("Timeout", "Destination Platform Server Settings", 96)]
		public int ExchangeWsTimeout
		{
			get
			{
				return this._exchangeWsTimeout;
			}
			
			set
			{
				this._exchangeWsTimeout = value;
			}
		}

		#region ExchangeWsCredentialMethod

		/// <summary>
		/// Worked case: with MigrationPlatformImport set to ExchangeOnlineArchive and a stored
		/// authentication value other than Modern, this getter still returns Impersonation whenever
		/// IsOffice365ExchangeOnlineArchiveImport accepts that platform, because it reads the
		/// overridden authentication getter and not the stored field.
		/// </summary>
		[Common.MigrationReadiness.MigrationReadiness("Settings_ExchangeWsCredentialMethod", "Settings_Prefix_Authentication")]
		[ExchangeWsSetting]
		[ReportingLayout("Credential Method", "Destination Platform Server Settings", 92)]
		[ExcludeFromChangeCapture]
		public ExchangeCredentialMethod ExchangeWsCredentialMethod
		{
			get
			{
				// Modern authentication with an Office365 or ExchangeOnlineArchive import always
				// reports Impersonation, whatever was stored in _exchangeWsCredentialMethod. A value set through the
				// setter is kept but is only seen for other platform and authentication
				// combinations.
				if (this.ExchangeWsAuthenticationMethod == ExchangeWSAuthenticationMethod.Modern &&
					(this.MigrationPlatformImport == MigrationPlatformImport.Office365 ||
					 this.MigrationPlatformImport == MigrationPlatformImport.ExchangeOnlineArchive))
				{
					return ExchangeCredentialMethod.Impersonation;
				}

				return this._exchangeWsCredentialMethod;
			}
			
			set
			{
				this._exchangeWsCredentialMethod = value;
			}
		}
		#endregion

		#region ExchangeWSAuthentificationMethod

		[Common.MigrationReadiness.MigrationReadiness("Settings_ExchangeWsAuthenticationMethod", "Settings_Prefix_Authentication")]
		[ExchangeWsSetting]
		[ReportingLayout("Authentication Method", "Destination Platform Server Settings", 91)]
		[ExcludeFromChangeCapture]
		public ExchangeWSAuthenticationMethod ExchangeWsAuthenticationMethod
		{
			get
			{
				// When PlatformHelper.IsOffice365ExchangeOnlineArchiveImport holds for the import
				// platform, the getter returns Modern and ignores the stored _exchangeWsAuthenticationMethod.
				// ExchangeWsCredentialMethod reads this getter, so the two overrides work
				// together: for Office365 and ExchangeOnlineArchive imports both forced values
				// apply.
				if (PlatformHelper.IsOffice365ExchangeOnlineArchiveImport(this.MigrationPlatformImport))
				{
					return ExchangeWSAuthenticationMethod.Modern;
				}

				return this._exchangeWsAuthenticationMethod;
			}
			
			// The setter always stores the value, but while IsOffice365ExchangeOnlineArchiveImport
			// holds the getter keeps returning Modern. The stored value only shows once
			// MigrationPlatformImport changes to a platform the helper rejects.
			set
			{
				this._exchangeWsAuthenticationMethod = value;
			}
		}
		#endregion
	}
}
