/*
 * Maps migration platform identifiers to string keys and display names. ExportPlatformMap turns a
 * source platform enum into a source-type key. ServerPlatformMap turns that key into a display
 * name. ImportPlatformMap turns a destination platform enum into a destination-type key. For
 * example, MigrationPlatformExport.ConsumerGmail gives "IMAP", which ServerPlatformMap then turns
 * into the display name "IMAP". All three maps are built from the string constants declared below,
 * so changing a constant's value changes every key or value that refers to it.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.LicenseV2
{
	public class PlatformDataConstants
	{
		/// <summary>
		/// Keys are the source-type keys plus DestinationTypeOffice365, which resolves to the same
		/// display name as SourceTypeExchangeWs. Several destination constants share their string
		/// with a source constant ("GoogleApps", "ExchangeOnlineArchive", "DropBox",
		/// "AzureStorage", "AmazonStorage", "GoogleCloudStorage", "GoogleVault"), so those
		/// destination keys also find a name here; for example, DestinationTypeGoogleApps gives
		/// "Google Workspace/Drive". Keys must be distinct strings, because the collection
		/// initializer calls Add, which throws on a duplicate and fails the class's static
		/// initialization.
		/// </summary>
		public static readonly Dictionary<string, string> ServerPlatformMap = new Dictionary<string, string>
		{
			{ SourceTypeBox, PlatformBox },
			{ SourceTypeDropbox, PlatformDropBox },
			{ SourceTypeExchange, PlatformExchange },
			{ SourceTypeExchangeOnlineArchive, PlatformExchangeOnlineArchive },
			{ SourceTypeExchangeWs, PlatformExchangeWs },
			{ SourceTypeFileSystem, PlatformFileSystem },
			{ SourceTypeGoogle, PlatformGoogleApps },
			{ SourceTypeGroupwise, PlatformGroupwise },
			{ SourceTypeImap, PlatformImap },
			{ SourceTypeMailArchive, PlatformMbox },
			{ SourceTypeNotes, PlatformNotes },
			{ SourceTypePst, PlatformPst },
			{ SourceTypeZimbra, PlatformZimbra },
			{ SourceTypeAzureStorage, PlatformAzureStorage },
			{ SourceTypeAmazonStorage, PlatformAmazonStorage },
			{ SourceTypeGoogleCloudStorage, PlatformGoogleCloudStorage },
			{ SourceTypeSharePoint, PlatformSharePoint },
			{ SourceTypeGoogleTakeout, PlatformGoogleTakeout },
			{ DestinationTypeOffice365, PlatformExchangeWs },
			{ SourceTypeGoogleVault, PlatformGoogleVault },
		};
		/// <summary>
		/// Many export values share one source type. Exchange2007 through Exchange2019,
		/// HostedExchange and Office365 all map to "ExchangeWs". ConsumerGmail, ConsumerOutlook and
		/// ConsumerYahoo map to "IMAP". Both Amazon and both Google Cloud storage values share
		/// their storage key. An export value that is not listed has no entry, so the indexer
		/// throws KeyNotFoundException and TryGetValue returns false. Example: Office365 gives
		/// "ExchangeWs", which ServerPlatformMap turns into "Office 365 and Microsoft Exchange 2007
		/// and higher".
		/// </summary>
		public static readonly Dictionary<MigrationPlatformExport, string> ExportPlatformMap = new Dictionary<MigrationPlatformExport, string>
		{
			{ MigrationPlatformExport.Box, SourceTypeBox },
			{ MigrationPlatformExport.Dropbox, SourceTypeDropbox },
			{ MigrationPlatformExport.Exchange2007, SourceTypeExchangeWs },
			{ MigrationPlatformExport.Exchange2010, SourceTypeExchangeWs },
			{ MigrationPlatformExport.Exchange2013, SourceTypeExchangeWs },
			{ MigrationPlatformExport.Exchange2016, SourceTypeExchangeWs },
			{ MigrationPlatformExport.Exchange2019, SourceTypeExchangeWs },
			{ MigrationPlatformExport.HostedExchange, SourceTypeExchangeWs },
			{ MigrationPlatformExport.ExchangeOnlineArchive, SourceTypeExchangeOnlineArchive },
			{ MigrationPlatformExport.FileSystem, SourceTypeFileSystem },
			{ MigrationPlatformExport.GoogleAppsMigration, SourceTypeGoogle },
			{ MigrationPlatformExport.GoogleVault, SourceTypeGoogleVault },
			{ MigrationPlatformExport.Imap, SourceTypeImap },
			{ MigrationPlatformExport.GroupWiseSystemAddressBook, SourceTypeGroupwise },
			{ MigrationPlatformExport.ConsumerGmail, SourceTypeImap },
			{ MigrationPlatformExport.ConsumerOutlook, SourceTypeImap },
			{ MigrationPlatformExport.ConsumerYahoo, SourceTypeImap },
			{ MigrationPlatformExport.GroupWise65, SourceTypeGroupwise },
			{ MigrationPlatformExport.GroupWise70, SourceTypeGroupwise },
			{ MigrationPlatformExport.GroupWise80, SourceTypeGroupwise },
			{ MigrationPlatformExport.GroupWise2014, SourceTypeGroupwise },
			{ MigrationPlatformExport.SharePoint2007, SourceTypeSharePoint },
			{ MigrationPlatformExport.SharePoint2010, SourceTypeSharePoint },
			{ MigrationPlatformExport.LotusNotes, SourceTypeNotes },
			{ MigrationPlatformExport.MailArchive, SourceTypeMailArchive },
			{ MigrationPlatformExport.Office365, SourceTypeExchangeWs },
			{ MigrationPlatformExport.Pst, SourceTypePst },
			{ MigrationPlatformExport.Zimbra, SourceTypeZimbra },
			{ MigrationPlatformExport.SharePoint2013, SourceTypeSharePoint },
			{ MigrationPlatformExport.SharePoint2016, SourceTypeSharePoint },
			{ MigrationPlatformExport.SharePoint2019, SourceTypeSharePoint },
			{ MigrationPlatformExport.AzureStorage, SourceTypeAzureStorage },
			{ MigrationPlatformExport.AmazonStorage, SourceTypeAmazonStorage },
			{ MigrationPlatformExport.BackupAmazonStorage, SourceTypeAmazonStorage },
			{ MigrationPlatformExport.GoogleCloudStorage, SourceTypeGoogleCloudStorage },
			{ MigrationPlatformExport.BackupGoogleCloudStorage, SourceTypeGoogleCloudStorage },
			{ MigrationPlatformExport.GoogleTakeout, SourceTypeGoogleTakeout },
		};
		/// <summary>
		/// Exchange2007 through Exchange2019 and Office365 all give "Office365"; each remaining
		/// entry maps to its own destination key.
		/// </summary>
		public static Dictionary<MigrationPlatformImport, string> ImportPlatformMap = new Dictionary<MigrationPlatformImport, string>
		{
			{ MigrationPlatformImport.Exchange2007, DestinationTypeOffice365 },
			{ MigrationPlatformImport.Exchange2010, DestinationTypeOffice365 },
			{ MigrationPlatformImport.Exchange2013, DestinationTypeOffice365 },
			{ MigrationPlatformImport.Exchange2016, DestinationTypeOffice365 },
			{ MigrationPlatformImport.Exchange2019, DestinationTypeOffice365 },
			{ MigrationPlatformImport.Office365, DestinationTypeOffice365 },
			{ MigrationPlatformImport.ExchangeOnlineArchive, DestinationTypeExchangeOnlineArchive },
			{ MigrationPlatformImport.AzureStorage, DestinationTypeAzureStorage },
			{ MigrationPlatformImport.AmazonStorage, DestinationTypeAmazonStorage },
			{ MigrationPlatformImport.GoogleCloudStorage, DestinationTypeGoogleCloudStorage },
			{ MigrationPlatformImport.GoogleApps, DestinationTypeGoogleApps },
			{ MigrationPlatformImport.GoogleVault, DestinationTypeGoogleVault },
		};
		// Platform definitions
		public const string PlatformGroupwise = "Novell GroupWise";
		public const string PlatformExchange = "Microsoft Exchange 2000/2003";
		/// <summary>
		/// Reached from two ServerPlatformMap keys, SourceTypeExchangeWs and
		/// DestinationTypeOffice365, so every Exchange and Office365 export shares this name.
		/// </summary>
		public const string PlatformExchangeWs = "Office 365 and Microsoft Exchange 2007 and higher";
		public const string PlatformGoogleApps = "Google Workspace/Drive";
		public const string PlatformNotes = "Lotus Notes";
		public const string PlatformGoogleVault = "Google Vault";
		public const string PlatformImap = "IMAP";
		public const string PlatformZimbra = "Zimbra";
		public const string PlatformFileSystem = "File System";
		public const string PlatformExchangeOnlineArchive = "Microsoft Exchange/Office 365 Online Archive";
		public const string PlatformPst = "PST Archive";
		/// <summary>
		/// This is the display name for the "MailArchive" source key, so MailArchive exports
		/// display as "Mbox Archive".
		/// </summary>
		public const string PlatformMbox = "Mbox Archive";
		public const string PlatformBox = "Box";
		public const string PlatformDropBox = "DropBox";
		public const string PlatformSharePoint = "SharePoint 2007/2010/2013/2016";
		public const string PlatformAzureStorage = "Azure Storage";
		public const string PlatformAmazonStorage = "Amazon S3";
		public const string PlatformGoogleCloudStorage = "Google Cloud Storage";
		public const string PlatformGoogleTakeout = "Google Takeout";
		public const string ExtraPlatformTeamDrives = "TeamDrive";
		/// <summary>
		/// Destination keys are the values of ImportPlatformMap. Because these are const,
		/// assemblies that reference them copy the value at compile time and keep the old string
		/// until they are rebuilt.
		/// </summary>
		public const string DestinationTypeOffice365 = "Office365";
		public const string DestinationTypeGoogleApps = "GoogleApps";
		public const string DestinationTypeGoogleVault = "GoogleVault";
		public const string DestinationTypeExchangeOnlineArchive = "ExchangeOnlineArchive";
		public const string DestinationTypeDropbox = "DropBox";
		public const string DestinationTypeAzureStorage = "AzureStorage";
		public const string DestinationTypeAmazonStorage = "AmazonStorage";
		public const string DestinationTypeGoogleCloudStorage = "GoogleCloudStorage";
		/// <summary>
		/// Source keys are the values of ExportPlatformMap and the keys of ServerPlatformMap, so a
		/// changed value must stay unique among ServerPlatformMap keys. SourceTypeImap and
		/// SourceTypeDropbox happen to equal their display names.
		/// </summary>
		public const string SourceTypeGroupwise = "GroupWise";
		public const string SourceTypeNotes = "Notes";
		public const string SourceTypeExchange = "Exchange";
		public const string SourceTypeExchangeWs = "ExchangeWs";
		public const string SourceTypeGoogle = "GoogleApps";
		public const string SourceTypeImap = "IMAP";
		public const string SourceTypeZimbra = "Zimbra";
		public const string SourceTypeFileSystem = "FileSystem";
		public const string SourceTypePst = "Pst";
		public const string SourceTypeExchangeOnlineArchive = "ExchangeOnlineArchive";
		public const string SourceTypeBox = "Box";
		public const string SourceTypeDropbox = "DropBox";
		public const string SourceTypeMailArchive = "MailArchive";
		public const string SourceTypeSharePoint = "SharePoint";
		public const string SourceTypeAzureStorage = "AzureStorage";
		public const string SourceTypeAmazonStorage = "AmazonStorage";
		public const string SourceTypeGoogleCloudStorage = "GoogleCloudStorage";
		public const string SourceTypeGoogleVault = "GoogleVault";
		public const string SourceTypeGoogleTakeout = "GoogleTakeout";
	}
}
