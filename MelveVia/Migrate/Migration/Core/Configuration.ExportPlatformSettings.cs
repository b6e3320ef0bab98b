/*
 * Holds one part of the partial Configuration class: the settings used when exporting from each
 * source platform, grouped in blocks for Exchange Web Services and SharePoint, IMAP, Zimbra,
 * Dropbox, Box, SharePoint on premises, Google Vault and Office 365 groups. The file has no
 * methods, and only one property has logic of its own. Each property is tagged with a group marker
 * attribute, sometimes with Sanitize or Encrypt flags. A ReportingLayout attribute gives its
 * label, section name and a number. An optional MigrationReadiness attribute gives a settings key
 * and usually a prefix key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Graph;
using Newtonsoft.Json;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Common.MigrationReadiness;
using System.Text.Json.Serialization;
using MelveVia.Migrate.Migration.Core.Enums;
using System.Text.Json;

namespace MelveVia.Migrate.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// This SharePoint timeout is tagged with the ExchangeWsExportSetting marker, as are the
        /// other SharePoint and Exchange properties in this first block. The two MigrationReadiness
        /// strings are a setting key followed by a prefix key.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_SharePointTimeoutExport",
            "Settings_Prefix_Sharepoint")]
        [ExchangeWsExportSetting]
        [ReportingLayout("SharePoint Timeout",
            "Source Platform Server Settings", 40.0f)]
        public int SharePointTimeoutExport { get; set; }
        
        /// <summary>
        /// The only property here with a backing field, sharePointTeamSites, which is kept on the
        /// class rather than generated, so the setter can normalise the value before it is stored.
        /// The getter returns the stored value unchanged.
        /// </summary>
        [ExchangeWsExportSetting(Sanitize = true)]
        [ReportingLayout("Team Sites Url",
            "Source Platform Migration Settings", 192.0f)]
        public string SharePointTeamSiteUrlExport
        {
            get
            {
                return sharePointTeamSites;
            }
            set
            {
                sharePointTeamSites = value?.Trim('/');
            }
        }

        /// <summary>
        /// Unlike most MigrationReadiness uses in this file, this one passes only the setting key
        /// and no prefix key.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_SharePointMySitesUrl")]
        [ExchangeWsExportSetting(Sanitize = true)]
        [ReportingLayout("My Sites Url",
            "Source Platform Migration Settings", 192.0f)]
        public string SharePointMySitesUrl { get; set; }


		/// <summary>
		/// The layout number 195.5f sits between the 195.0f of SharePointDocumentSharingType and
		/// values in the 192 range, all in the same "Source Platform Migration Settings" section.
		/// </summary>
		[ExchangeWsExportSetting]
        [ReportingLayout("Export Batch Size",
            "Source Platform Migration Settings", 195.5f)]
        public int SharePointBatchSizeExport { get; set; }



        /// <summary>
        /// Tagged with the Transfer prefix, while the two recoverable-items settings below use the
        /// Email prefix.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_ExchangeWsAnchorMailboxExport",
            "Settings_Prefix_Transfer")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Use X-AnchorMailbox Header",
            "Source Platform Server Settings", 192.1f)]
        public bool ExchangeWsAnchorMailboxExport { get; set; }

        /// <summary>
        /// Its layout number 192.2f comes just before the 192.3f of the label/category string
        /// below. Both sit in the server settings section under the Email prefix.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_ExchangeWsIncludeRecoverableMailItems",
            "Settings_Prefix_Email")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Include Recoverable Mail Items",
            "Source Platform Server Settings", 192.2f)]
        public RecoverableItemsMigration ExchangeWsIncludeRecoverableMailItems { get; set; }

        [Common.MigrationReadiness.MigrationReadiness("Settings_ExchangeWsRecoverableMailItemsLabel",
            "Settings_Prefix_Email")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Recoverable Mail Items Label/Category",
            "Source Platform Server Settings", 192.3f )]
        public string ExchangeWsRecoverableMailItemsLabel { get; set; }


        
        /// <summary>
        /// Uses the same DocumentEmailSharingType enum as SharePointOnPremiseDocumentSharingType
        /// further down, but with the ExchangeWsExportSetting marker.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_SharePointDocumentSharingType",
            "Settings_Prefix_Sharepoint")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Document Sharing",
            "Source Platform Migration Settings", 195.0f)]
        public DocumentEmailSharingType SharePointDocumentSharingType { get; set; }



        // IMAP

        [ImapSetting(Sanitize = true)]
        [ReportingLayout("Server Address",
            "Source Platform Server Settings" , 54.0f )]
        public string ImapServerAddress { get; set; }

        /// <summary>
        /// Plain int with no range check in this class, so it holds whatever value is assigned,
        /// including 0 or a negative number.
        /// </summary>
        [ImapSetting]
        [ReportingLayout("Server Port",
            "Source Platform Server Settings", 55.0f )]
        public int ImapServerPort { get; set; }

        /// <summary>
        /// Sanitize is set on the user-name and address strings of this block, but not on the port,
        /// SSL, authentication or timeout values.
        /// </summary>
        [ImapSetting(Sanitize = true)]
        [ReportingLayout("Admin User Name",
            "Source Platform Server Settings", 57.0f)]
        public string ImapAdminName { get; set; }

        /// <summary>
        /// Like every Encrypt = true property in this file, this password has no ReportingLayout
        /// attribute.
        /// </summary>
        [ImapSetting(Encrypt = true, Sanitize = true)]
        public string ImapAdminPassword { get; set; }


        /// <summary>
        /// The IMAP layout numbers run from 54.0f to 60.2f. This flag at 56.0f falls between the
        /// port (55.0f) and the admin name (57.0f).
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_ImapSSL",
            "Settings_Prefix_Server")]
        [ImapSetting]
        [ReportingLayout("Use SSL",
            "Source Platform Server Settings", 56.0f )]
        public bool ImapSSL { get; set; }
        
        /// <summary>
        /// Typed with the ImapAuthentication enum, whose name is the same as the property's.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_ImapAuthentication",
            "Settings_Prefix_Server")]
        [ImapSetting]
        [ReportingLayout("Authentication",
            "Source Platform Server Settings", 58.0f )]
        public ImapAuthentication ImapAuthentication { get; set; }
        
        /// <summary>
        /// The test name and test password below share the Test prefix key, while the connection
        /// settings use the Server or Timeout prefix.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_ImapTestName",
            "Settings_Prefix_Test")]
        [ImapSetting(Sanitize = true)]
        [ReportingLayout("Test User Name",
            "Source Platform Server Settings", 60.0f)]
        public string ImapTestName { get; set; }
        
        /// <summary>
        /// Encrypted and sanitized like ImapAdminPassword, but unlike it this one also carries a
        /// MigrationReadiness key.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_ImapTestPassword",
            "Settings_Prefix_Test")]
        [ImapSetting(Encrypt = true, Sanitize = true)]
        public string ImapTestPassword { get; set; }

        /// <summary>
        /// The connect and read timeouts are separate ints with consecutive layout numbers, 60.1f
        /// and 60.2f, after the test name at 60.0f.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_ImapServerConnectTimeout",
            "Settings_Prefix_Timeout")]
        [ImapSetting]
        [ReportingLayout("Connect Timeout",
            "Source Platform Server Settings", 60.1f)]
        public int ImapServerConnectTimeout { get; set; }
        
        /// <summary>
        /// No unit or bounds are set on this value in this class.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_ImapServerReadTimeout",
            "Settings_Prefix_Timeout")]
        [ImapSetting]
        [ReportingLayout("Read Timeout",
            "Source Platform Server Settings", 60.2f)]
        public int ImapServerReadTimeout { get; set; }

        

        // Zimbra

        [ZimbraSetting(Sanitize = true)]
        [ReportingLayout("Server Address",
            "Source Platform Server Settings", 47.0f)]
        public string ZimbraServerAddress { get; set; }
        
        /// <summary>
        /// The REST protocol and the SOAP protocol below both use the ConnectionProtocol enum and
        /// both carry layout number 48.0f.
        /// </summary>
        [ZimbraSetting]
        [ReportingLayout("REST Connection Protocol",
            "Source Platform Server Settings", 48.0f)]
        public ConnectionProtocol ZimbraConnectionProtocol { get; set; }
        
        /// <summary>
        /// Set apart from ZimbraConnectionProtocol, so the SOAP connection can use a different
        /// protocol value from the REST one.
        /// </summary>
        [ZimbraSetting]
        [ReportingLayout("SOAP Connection Protocol",
            "Source Platform Server Settings", 48.0f)]
        public ConnectionProtocol ZimbraSoapConnectionProtocol { get; set; }
        
        /// <summary>
        /// The SOAP and REST ports are separate ints, which lets the two endpoints listen on
        /// different ports.
        /// </summary>
        [ZimbraSetting]
        [ReportingLayout("SOAP Port",
            "Source Platform Server Settings", 49.0f)]
        public int ZimbraSOAPPort { get; set; }

        [ZimbraSetting]
        [ReportingLayout("REST Port",
            "Source Platform Server Settings", 50.0f)]
        public int ZimbraRESTPort { get; set; }

        [ZimbraSetting(Sanitize = true)]
        [ReportingLayout("Admin User Name",
            "Source Platform Server Settings", 51.0f)]
        public string ZimbraAdminName { get; set; }
        
        /// <summary>
        /// Encrypted and sanitized with no reporting entry, matching the admin password handling in
        /// the IMAP block.
        /// </summary>
        [ZimbraSetting(Encrypt = true, Sanitize = true)]
        public string ZimbraAdminPassword { get; set; }
        
        /// <summary>
        /// Despite the property name, the reporting label presents this value as a test email
        /// address.
        /// </summary>
        [ZimbraSetting(Sanitize = true)]
        [ReportingLayout("Test Email Address",
            "Source Platform Server Settings", 52.0f)]
        public string ZimbraTestUserName { get; set; }
        
        /// <summary>
        /// The one Zimbra string here without the Sanitize flag.
        /// </summary>
        [ZimbraSetting]
        [ReportingLayout("Domain",
            "Source Platform Server Settings", 53.0f)]
        public string ZimbraDomain { get; set; }


        // Dropbox


        [DropboxExportSetting]
        [ReportingLayout("Timeout",
            "Source Platform Server Settings", 66.0f )]
        public int DropboxTimeoutExport { get; set; }

        /// <summary>
        /// This token and the authorisation code below are both encrypted and sanitized and have no
        /// reporting entry.
        /// </summary>
        [DropboxExportSetting(Encrypt = true, Sanitize = true)]
        public string DropboxTeamMemberFileAccessTokenExport { get; set; }

        [DropboxExportSetting(Encrypt = true, Sanitize = true)]
        public string DropboxAuthorisationCodeExport { get; set; }

        /// <summary>
        /// The only property in this file marked ExcludeFromChangeCapture. Unlike
        /// BoxAdminEmailExport, it does not set Sanitize.
        /// </summary>
        [DropboxExportSetting, ExcludeFromChangeCapture]
        [ReportingLayout("Admin Email",
            "Source Platform Server Settings", 64.0f )]
        public string DropboxAdminEmailExport { get; set; }

        /// <summary>
        /// Shares layout number 65.0f with DropboxMaximumResultsPerRequestExport, just as the admin
        /// email and test user name share 64.0f.
        /// </summary>
        [DropboxExportSetting]
        [ReportingLayout("Retry Count",
            "Source Platform Server Settings", 65.0f )]
        public int DropboxRetryCountExport { get; set; }

        [DropboxExportSetting(Sanitize = true)]
        [ReportingLayout("Test User Name",
            "Source Platform Server Settings", 64.0f )]
        public string DropboxTestUserNameExport { get; set; }

        /// <summary>
        /// The only Dropbox setting in this file with a MigrationReadiness key, here using the
        /// Document prefix.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_DropboxMaximumResultsPerRequestExport",
            "Settings_Prefix_Document")]
        [DropboxExportSetting]
        [ReportingLayout("Maximum Results Per Request",
            "Source Platform Server Settings", 65.0f )]
        public int DropboxMaximumResultsPerRequestExport { get; set; }

        /// <summary>
        /// Tagged DropboxImportSetting and placed in the "Destination Platform Migration Settings"
        /// section, unlike the export-side Dropbox settings around it.
        /// </summary>
        [DropboxImportSetting]
        [ReportingLayout("Domain",
            "Destination Platform Migration Settings", 64.0f )]
        public string DropboxDomain { get; set; }


        // Box


        [BoxExportSetting(Sanitize = true)]
        [ReportingLayout("Admin Email",
            "Source Platform Server Settings", 69.0f)]
        public string BoxAdminEmailExport { get; set; }

        /// <summary>
        /// Box retry count at 73.0f and timeout at 71.0f; the test user name (70.0f) sits between
        /// the admin email and the timeout.
        /// </summary>
        [BoxExportSetting]
        [ReportingLayout("Retry Count",
            "Source Platform Server Settings", 73.0f)]
        public int BoxRetryCountExport { get; set; }

        [BoxExportSetting]
        [ReportingLayout("Timeout",
            "Source Platform Server Settings", 71.0f)]
        public int BoxTimeoutExport { get; set; }
        
        [BoxExportSetting(Sanitize = true)]
        [ReportingLayout("Test User Name",
            "Source Platform Server Settings", 70.0f)]
        public string BoxTestUserNameExport { get; set; }

		/// <summary>
		/// The only property in this file marked PersistedFile, in addition to the Box group
		/// marker. Its layout number 73.1f follows the retry count.
		/// </summary>
		[BoxExportSetting]
		[ReportingLayout("JWT Configuration File",
	        "Source Platform Server Settings", 73.1f)]
		[PersistedFile]
		public string JWTConfigurationFile { get; set; }

        // SharePoint On Premise 

        [SharePointOnPremiseExportSetting(Sanitize = true)]
        [ReportingLayout("Admin Name",
            "Source Platform Server Settings", 1.0f)]
        public string SharePointOnPremiseAdminNameExport { get; set; }

        /// <summary>
        /// Encrypted and sanitized, with no reporting entry, like the other passwords in this file.
        /// </summary>
        [SharePointOnPremiseExportSetting(Encrypt = true, Sanitize = true)]
        public string SharePointOnPremiseAdminPasswordExport { get; set; }

        /// <summary>
        /// Shares layout number 3.0f with SharePointOnPremiseCentralAdministrationUrlExport, and
        /// unlike it is not sanitized.
        /// </summary>
        [SharePointOnPremiseExportSetting]
        [ReportingLayout("Domain Name",
            "Source Platform Server Settings", 3.0f)]
        public string SharePointOnPremiseDomainNameExport { get; set; }

        [SharePointOnPremiseExportSetting(Sanitize = true)]
        [ReportingLayout("Central Administration Url",
            "Source Platform Server Settings", 3.0f)]
        public string SharePointOnPremiseCentralAdministrationUrlExport { get; set; }

        [SharePointOnPremiseExportSetting(Sanitize = true)]
        [ReportingLayout("Test Username",
            "Source Platform Server Settings", 4.0f)]
        public string SharePointOnPremiseTestUserNameExport { get; set; }

        [SharePointOnPremiseExportSetting(Sanitize = true)]
        [ReportingLayout("Test Team Site",
            "Source Platform Server Settings", 5.0f)]
        public string SharePointOnPremiseTestTeamSiteExport { get; set; }

        [SharePointOnPremiseExportSetting(Sanitize = true)]
        [ReportingLayout("My Sites Url",
            "Source Platform Server Settings", 6.0f)]
        public string SharePointOnPremiseMySiteUrlExport { get; set; }

        /// <summary>
        /// The retry count and timeout below are both tagged with the Transfer prefix.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_SharePointOnPremiseRetryCountExport",
            "Settings_Prefix_Transfer")]
        [SharePointOnPremiseExportSetting]
        [ReportingLayout("Retry Count",
            "Source Platform Server Settings", 7.0f)]
        public int SharePointOnPremiseRetryCountExport { get; set; }

        [Common.MigrationReadiness.MigrationReadiness("Settings_SharePointOnPremiseTimeoutExport",
            "Settings_Prefix_Transfer")]
        [SharePointOnPremiseExportSetting]
        [ReportingLayout("Timeout",
            "Source Platform Server Settings", 8.0f)]
        public int SharePointOnPremiseTimeoutExport { get; set; }

        [SharePointOnPremiseExportSetting(Sanitize = true)]
        [ReportingLayout("Team Sites Url",
            "Source Platform Server Settings", 10.0f)]
        public string SharePointOnPremiseTeamSiteUrlExport { get; set; } 
			
        /// <summary>
        /// Batch size and sharing type move to the "Source Platform Migration Settings" section,
        /// while the connection details above use the server settings section.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_SharePointOnPremiseBatchSizeExport",
            "Settings_Prefix_Document")]
        [SharePointOnPremiseExportSetting]
        [ReportingLayout("Batch Size",
            "Source Platform Migration Settings", 11.0f)]
        public int SharePointOnPremiseBatchSizeExport { get; set; }

        [Common.MigrationReadiness.MigrationReadiness("Settings_SharePointOnPremiseDocumentSharingType",
            "Settings_Prefix_Document")]
        [SharePointOnPremiseExportSetting]
        [ReportingLayout("Sharing",
            "Source Platform Migration Settings", 12.0f)]
        public DocumentEmailSharingType SharePointOnPremiseDocumentSharingType { get; set; }

		/// <summary>
		/// Carries no attributes at all, so it is not tagged with the on-premises group marker, a
		/// reporting entry or a readiness key.
		/// </summary>
		public bool SharePointOnPremiseIncludeSubSiteCollections { get; set; }

		/// <summary>
		/// A settable list, so it can be replaced as a whole or left null; nothing in this class
		/// creates an empty list. It is reported under its own "Document Options" section at
		/// 136.0f.
		/// </summary>
		[Common.MigrationReadiness.MigrationReadiness("Settings_SharePointOnPremiseDocumentLibraryBaseTemplateExport",
            "Settings_Prefix_Document")]
        [SharePointOnPremiseExportSetting]
        [ReportingLayout("Document BaseTemplate IDs",
            "Document Options", 136.0f)]
        public List<string> SharePointOnPremiseDocumentLibraryBaseTemplateExport { get; set; }

        /// <summary>
        /// This partition size and the data scope below carry no attributes, unlike the tagged
        /// Google Vault settings that follow.
        /// </summary>
        public GoogleVaultExportPartitionSizes GoogleVaultExportPartitionSize { get; set; }

        public GoogleVaultExportDataScopeTypes GoogleVaultExportDataScope { get; set; }

        /// <summary>
        /// The Google Vault settings from here through GoogleVaultExportPreserveMattersOnCompletion
        /// share the GoogleVaultSetting marker and the Vault prefix key.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_GoogleVaultExportPollingInterval",
            "Settings_Prefix_Vault")]
        [GoogleVaultSetting]
        [ReportingLayout("Polling Interval",
            "Source Platform Migration Settings", 67.0f)]
        public int GoogleVaultExportPollingInterval { get; set; }

        /// <summary>
        /// Separate search-term strings for mail, chat and drive let each content type be filtered
        /// on its own, at layout numbers 68.0f, 68.2f and 68.3f.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_GoogleVaultExportMailSearchTerm",
            "Settings_Prefix_Vault")]
        [GoogleVaultSetting]
        [ReportingLayout("Search Term",
            "Source Platform Migration Settings", 68.0f)]
        public string GoogleVaultExportMailSearchTerm { get; set; }

        [Common.MigrationReadiness.MigrationReadiness("Settings_GoogleVaultExportChatSearchTerm",
            "Settings_Prefix_Vault")]
        [GoogleVaultSetting]
        [ReportingLayout("Chat Search Term", "Source Platform Migration Settings", 68.2f)]
        public string GoogleVaultExportChatSearchTerm { get; set; }

        [Common.MigrationReadiness.MigrationReadiness("Settings_GoogleVaultExportDriveSearchTerm",
            "Settings_Prefix_Vault")]
        [GoogleVaultSetting]
        [ReportingLayout("Drive Search Term", "Source Platform Migration Settings", 68.3f)]
        public string GoogleVaultExportDriveSearchTerm { get; set; }


        /// <summary>
        /// This concurrent export limit and the download limit below are independent ints; this
        /// class puts no relation or bound on them.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_GoogleVaultExportConcurrentExportLimit",
            "Settings_Prefix_Vault")]
        [GoogleVaultSetting]
        [ReportingLayout("Concurrent Export Limit", "Source Platform Migration Settings", 68.5f)]
        public int GoogleVaultExportConcurrentExportLimit { get; set; }

        /// <summary>
        /// Tagged GoogleVaultSetting but with no reporting entry or readiness key.
        /// </summary>
        [GoogleVaultSetting]
        public GoogleVaultSemaphoreDatastoreMethod GoogleVaultSemaphoreDatastoreMethod { get; set; }

        [Common.MigrationReadiness.MigrationReadiness("Settings_GoogleVaultExportConcurrentDownloadLimit",
            "Settings_Prefix_Vault")]
        [GoogleVaultSetting]
        [ReportingLayout("Concurrent Download Limit", "Source Platform Migration Settings", 69.0f)]
        public int GoogleVaultExportConcurrentDownloadLimit { get; set; }

        /// <summary>
        /// Kept as a free-form string; nothing here checks it against known time zone names.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_GoogleVaultExportTimeZone",
            "Settings_Prefix_Vault")]
        [GoogleVaultSetting]
        [ReportingLayout("Search TimeZone", "Source Platform Migration Settings", 70.0f)]
        public string GoogleVaultExportTimeZone { get; set; }

        
        [Common.MigrationReadiness.MigrationReadiness("Settings_GoogleVaultExportPreserveMattersOnCompletion",
            "Settings_Prefix_Vault")]
        [GoogleVaultSetting]
        [ReportingLayout("Preserve Matters On Completion", "Source Platform Migration Settings", 71.0f)]
        public bool GoogleVaultExportPreserveMattersOnCompletion { get; set; }
        
        /// <summary>
        /// The archive settings from here to GoogleVaultArchiveAutoMessageIds use GlobalSetting
        /// together with a GoogleVaultArchive marker, rather than GoogleVaultSetting.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_GoogleVaultArchiveLabel",
            "Settings_Prefix_Mail_Archive")]
        [GlobalSetting]
        [GoogleVaultArchive]
        [ReportingLayout("Archive Label",
            "Source Platform Migration Settings", 190.0f)]
        public string GoogleVaultArchiveLabel { get; set; }


        /// <summary>
        /// Reported at 188f, ahead of the archive label at 190.0f and the message-id flag at 191f
        /// in the same section.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_GoogleVaultArchiveDestinationFolderType",
            "Settings_Prefix_Mail_Archive")]
        [GlobalSetting]
        [GoogleVaultArchive]
        [ReportingLayout("Archive Labelling",
            "Source Platform Migration Settings", 188f)]
        public GoogleVaultArchiveDestinationFolderType GoogleVaultArchiveDestinationFolderType { get; set; }


        /// <summary>
        /// Grouped under the Email prefix, while the two archive settings above use the
        /// Mail_Archive prefix.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_GoogleVaultArchiveAutoMessageIds",
            "Settings_Prefix_Email")]
        [GlobalSetting]
        [GoogleVaultArchive]
        [ReportingLayout("Auto Generate Missing Message Ids",
            "Source Platform Migration Settings", 191f)]
        public bool GoogleVaultArchiveAutoMessageIds { get; set; }

        /// <summary>
        /// Tagged FileSystem instead of GoogleVaultArchive, and reported far down the section at
        /// 538.0f. Being a settable list, it may be null.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_GoogleVaultArchiveSpecialFolderNames",
            "Settings_Prefix_Email")]
        [GlobalSetting]
        [FileSystem]
        [ReportingLayout("Google Vault Special Folder Names",
            "Source Platform Migration Settings", 538.0f)]
        public List<string> GoogleVaultArchiveSpecialFolderNames { get; set; }

        /// <summary>
        /// Tagged GoogleVaultSetting but has no MigrationReadiness key, unlike most Vault settings
        /// here.
        /// </summary>
        [GoogleVaultSetting]
        [ReportingLayout("Migrate Spam",
            "Source Platform Migration Settings", 72.0f )]
        public bool GoogleVaultMigrateSpam { get; set; }


        /// <summary>
        /// Combines GlobalSetting with the Office365Group marker and uses the Office_Groups prefix.
        /// It shares layout number 190.0f with GoogleVaultArchiveLabel.
        /// </summary>
        [Common.MigrationReadiness.MigrationReadiness("Settings_ExportChannelMessageType",
            "Settings_Prefix_Office_Groups")]
        [GlobalSetting]
        [Office365Group]
        [ReportingLayout("Export Channel Message Type",
            "Source Platform Migration Settings", 190.0f)]
        public ExportChatMessage ExportChannelMessageType { get; set; }
    }
}
