/*
 * Defines the numbers for MigrationPlatformImport and the metadata attached to them. Members
 * GoogleApps to AmazonStorage (0 to 11) each carry a PlatformIcon and a Description. All of them
 * except Exchange2010 to Exchange2019 also carry a PlatformGroup, which gives a heading, a
 * category and a route constant. Undefined and the members numbered 12 to 66 carry no attributes.
 * The remaining names are aliases that share an earlier value, so parsing one yields the same
 * number as its target.
 */
using MelveVia.Migrate.Migration.Core.Attributes;
using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Members without an explicit value number on from the one before, so GoogleApps is 0 through
    /// Office365 at 7, and 8 is left unused.
    /// </summary>
    public enum MigrationPlatformImport
    {
        /// <summary>
        /// GoogleApps is 0, the enum's default, so an unassigned field or a stored zero reads as
        /// GoogleApps, not Undefined.
        /// </summary>
        [PlatformGroup("Google Workspace", "Cloud Platforms", PlatformConstants.Routes.GOOGLE_APPS_ROUTE)]
        [PlatformIcon(PlatformConstants.Icons.GOOGLE_APPS_ICON)]
        [Description("Google Workspace")]
        GoogleApps,
        /// <summary>
        /// Taken by the second PlatformGroup argument, the grouped members fall into three
        /// categories: Cloud Platforms has GoogleApps and Office365, Legacy Platforms has
        /// Exchange2007, and Archives has the other five.
        /// </summary>
        [PlatformGroup("Google Vault", "Archives", PlatformConstants.Routes.GOOGLE_VAULT_ROUTE)]
        [PlatformIcon(PlatformConstants.Icons.GOOGLE_VAULT_ICON)]
        [Description("Google Vault")]
        GoogleVault,
        /// <summary>
        /// Only Exchange2007 carries the group, and it lists the later Exchange versions by their
        /// integer values, so that one entry covers every version.
        /// </summary>
        [PlatformGroup("Microsoft Exchange", "Legacy Platforms", PlatformConstants.Routes.EXCHANGE_ROUTE, (int)MigrationPlatformImport.Exchange2010, (int)MigrationPlatformImport.Exchange2013, (int)MigrationPlatformImport.Exchange2016, (int)MigrationPlatformImport.Exchange2019)]
        [PlatformIcon(PlatformConstants.Icons.EXCHANGE_ICON)]
        [Description("Microsoft Exchange 2007 SP1+/BPOS")]
        Exchange2007,
        /// <summary>
        /// With no PlatformGroup of its own, this member is grouped only through value 3 in the
        /// list on Exchange2007.
        /// </summary>
        [PlatformIcon(PlatformConstants.Icons.EXCHANGE_ICON)]
        [Description("Microsoft Exchange 2010 SP2+")]
        Exchange2010,
        [PlatformIcon(PlatformConstants.Icons.EXCHANGE_ICON)]
        [Description("Microsoft Exchange 2013")]
        Exchange2013,
        [PlatformIcon(PlatformConstants.Icons.EXCHANGE_ICON)]
        [Description("Microsoft Exchange 2016")]
        Exchange2016,
        [PlatformIcon(PlatformConstants.Icons.EXCHANGE_ICON)]
        [Description("Microsoft Exchange 2019 or Higher")]
        Exchange2019,
        /// <summary>
        /// ExchangeOnlineArchive and Office365 share OFFICE_ROUTE, so the route alone does not tell
        /// them apart; their category and icon differ.
        /// </summary>
        [PlatformGroup("Microsoft 365 Online Archive", "Archives", PlatformConstants.Routes.OFFICE_ROUTE)]
        [PlatformIcon(PlatformConstants.Icons.OFFICE_ARCHIVE_ICON)]
        [Description("Microsoft 365 Online Archive")]
        ExchangeOnlineArchive,
        [PlatformGroup("Microsoft 365", "Cloud Platforms", PlatformConstants.Routes.OFFICE_ROUTE)]
        [PlatformIcon(PlatformConstants.Icons.OFFICE_ICON)]
        [Description("Microsoft 365")]
        Office365,
        /// <summary>
        /// Fixed at 9 so that the stored value stays the same whatever members are added above it.
        /// </summary>
        [PlatformGroup("Azure Storage", "Archives", PlatformConstants.Routes.AZURE_STORAGE_IMPORT_ROUTE)]
        [PlatformIcon(PlatformConstants.Icons.AZURE_STORAGE_ICON)]
        [PlatformCentralisedLogging]
        [Description("Azure Storage")]
        AzureStorage = 9,
        /// <summary>
        /// Only AzureStorage and GoogleCloudStorage carry PlatformCentralisedLogging; AmazonStorage
        /// does not.
        /// </summary>
        [PlatformGroup("Google Cloud Storage", "Archives", PlatformConstants.Routes.GOOGLE_CLOUD_STORAGE_IMPORT_ROUTE)]
        [PlatformIcon(PlatformConstants.Icons.GOOGLE_CLOUD_STORAGE_ICON)]
        [PlatformCentralisedLogging]
        [Description("Google Cloud Storage")]
        GoogleCloudStorage = 10,
        [PlatformGroup("Amazon S3", "Archives", PlatformConstants.Routes.AMAZON_STORAGE_ROUTE)]
        [PlatformIcon(PlatformConstants.Icons.AMAZON_STORAGE_ICON)]
        [Description("Amazon S3")]
        AmazonStorage = 11,

        // Values that callers name and that had no member of their own.
        Undefined = -1,
        /// <summary>
        /// Every member from Undefined on has an explicit value. Because Undefined is -1, a member
        /// added after it without a value would be numbered 0 and clash with GoogleApps.
        /// </summary>
        OneDrive = 12,
        OneDriveBusiness = 13,
        SharePoint = 14,
        SharePointOnline = 15,
        SharePointDocumentLibrary = 16,
        Teams = 17,
        Box = 18,
        DropBox = 19,
        GoogleSharedDrive = 20,
        GoogleWorkspaceIndividual = 21,
        GoogleWorkspaceAdmin = 22,
        GoogleWorkspaceRegional = 23,
        GoogleGroup = 24,
        GoogleTakeout = 25,
        GoogleGmailSMTP = 26,
        GovG5 = 27,
        MicrosoftVault = 28,
        /// <summary>
        /// Exchange is 29, apart from Exchange2007 to Exchange2019 (2 to 6), so a check for those
        /// versions does not match it.
        /// </summary>
        Exchange = 29,
        EWS = 30,
        ExchangeOnline = 31,
        LiveExchange = 32,
        ExchangeOnPremEwsIemDirect = 33,
        ExchangeWS2003SP2 = 34,
        MS2003 = 35,
        Office365Gip = 36,
        Native = 37,
        Pst = 38,
        Outlook = 39,
        Local = 40,
        MailItems = 41,
        MailOnlyOldFormat = 42,
        Default = 43,
        Import_Export = 44,
        CSVImapGmail = 45,
        ImapCPanel = 46,
        ImapGmail = 47,
        ImapOffice365 = 48,
        MigrateZimbra = 49,
        GroupWise = 50,
        eGroupWise = 51,
        DispatchFeed = 52,
        ObbeNoCore = 53,
        ObbeNoV2CoreImport = 54,
        ObbeNoRESTImport = 55,
        ObbeNoDBCoreStaging = 56,
        ObbeNoLicensingV3Import = 57,
        ObbeNoV2stageImport = 58,
        A1 = 59,
        Kerio = 60,
        Kerio8 = 61,
        KerioV6 = 62,
        MailEnable = 63,
        Protinus = 64,
        VCloud = 65,
        VCloudRecall = 66,

        // Other spellings that callers use for the values above.
        None = Undefined,
        /// <summary>
        /// None, NotSet and NoImport all equal -1 and compare equal to Undefined. Which of the
        /// names ToString prints for a shared value is not fixed by .NET.
        /// </summary>
        NotSet = Undefined,
        NoImport = Undefined,
        /// <summary>
        /// Enum.Parse matches case by default, so Google and google are separate names. Each name
        /// down to GoogleExchange parses to 0, GoogleApps.
        /// </summary>
        Google = GoogleApps,
        google = GoogleApps,
        GoogleAppsMigration = GoogleApps,
        GoogleWorkspace = GoogleApps,
        GoogleWorkSpace = GoogleApps,
        GSuite = GoogleApps,
        GSuites = GoogleApps,
        Gsuite = GoogleApps,
        GoogleSuite = GoogleApps,
        GMail = GoogleApps,
        Gmail = GoogleApps,
        GoogleDrive = GoogleApps,
        GoogleExchange = GoogleApps,
        Vault = GoogleVault,
        Exchange2007WS = Exchange2007,
        /// <summary>
        /// Microsoft and ExchangeOffice365 are 7 (Office365), not 6 (ExchangeOnlineArchive).
        /// </summary>
        Microsoft = Office365,
        ExchangeOffice365 = Office365,
        Azure = AzureStorage,
        AzureStorageImport = AzureStorage,
        GoogleCloudPlatform = GoogleCloudStorage,
        GoogleCloudStorageImport = GoogleCloudStorage,
        Amazon = AmazonStorage,
        AmazonS3 = AmazonStorage,
        AmazonStorageImport = AmazonStorage,
        /// <summary>
        /// O365OneDrive, BOX and Localcopy resolve to 12, 18 and 40, members that carry no
        /// attributes.
        /// </summary>
        O365OneDrive = OneDrive,
        BOX = Box,
        Localcopy = Local,
    }
}
