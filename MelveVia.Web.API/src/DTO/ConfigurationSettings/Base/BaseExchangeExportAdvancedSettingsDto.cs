using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.Common;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels.Domain;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Base;

/// <summary>
/// Advanced settings for Exchange providers
/// </summary>
[DomainSettingsMap(typeof(BaseOfficeExchangeAdvancedExport))]
public class BaseExchangeExportAdvancedSettingsDto
{
	/// <summary>
	/// Gets or sets the Windows time zone used for the export.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExportTimeZone))]
	[DropdownOptions(DropdownOptionsType.WindowsTz)]
	public string? ExportTimeZone { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to include all Public Folders in the Exchange export schema list.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsIncludePublicFoldersList))]
	public bool? ExchangeWsIncludePublicFoldersList { get; set; }

	/// <summary>
	/// Gets or sets the Public Folder UserName
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsPublicFolderUserName))]
	public string? ExchangeWsPublicFolderUserName { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to export mailbox rules.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExportMailboxRules))]
	public bool? ExportMailboxRules { get; set; }

	/// <summary>
	/// Gets or sets the primary contact for Items.
	/// </summary>
	[JsonConverter(typeof(JsonStringEnumConverter))]
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsPrimaryContactType))]
	public PrimaryContactType? ExchangeWsPrimaryContactType { get; set; }

	/// <summary>
	/// Exchange, exclude group contact aliases during export.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExcludeGroupGALContactAliases))]
	public bool? ExcludeGroupGALContactAliases { get; set; }

	/// <summary>
	/// The exclude items of the specified Item Class. For example, IPM.Note.Secure.Sign.Encrypt
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsExcludedItemTypes))]
	public List<string>? ExchangeWsExcludedItemTypes { get; set; }

	/// <summary>
	/// The include items of the specified Item Class. For example, IPM.Note.Secure.Sign.Encrypt
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsIncludedItemTypes))]
	public List<string>? ExchangeWsIncludedItemTypes { get; set; }

	/// <summary>
	/// Enable Exchange item export logging, this will create a log file for every excluded item.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsLogExcludedItems))]
	public bool? ExchangeWsLogExcludedItems { get; set; }

	/// <summary>
	/// Match EWS Smime Error; this will re-export items that fail due to Smime Signature Failure.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsMigrateSmimeUnmodified))]
	public bool? ExchangeWsMigrateSmimeUnmodified { get; set; }

	/// <summary>
	/// Gets or sets the recoverable mail item migration setting.
	/// </summary>
	/// <remarks>
	/// Can only be set to RecoverableItems with an Item folder path label, the label will determine where the recoverable items are placed in the Item folder path
	/// </remarks>
	[JsonConverter(typeof(JsonStringEnumConverter))]
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsIncludeRecoverableMailItems))]
	public RecoverableItemsMigration? ExchangeWsIncludeRecoverableMailItems { get; set; }

	/// <summary>
	/// Label to be applied to recoverable items, this will be displayed on the items Item Path
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsRecoverableMailItemsLabel))]
	public string? ExchangeWsRecoverableMailItemsLabel { get; set; }

	/// <summary>
	/// Gets or sets a list of extended MAPI property names to be used for the extraction process.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExtendedMapiProperties))]
	public List<ExtendedMapiPropertyName>? ExtendedMapiProperties { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to export mailbox delegates.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsDelegates))]
	public bool? ExchangeWsDelegates { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to export signatures
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsSignatures))]
	public bool? ExchangeWsSignatures { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to export out of office settings.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsOutOfOffice))]
	public bool? ExchangeWsOutOfOffice { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to export Meetings attendance under organizer.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsMigrateNonOrganizerAttendeeStatus))]
	public bool? ExchangeWsMigrateNonOrganizerAttendeeStatus { get; set; }

	/// <summary>
	/// Indicates the destination archive type for email stub/link creation.
	/// </summary>
	[JsonConverter(typeof(JsonStringEnumConverter))]
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsArchive2AnywhereType))]
	public StubArchiveType? ExchangeWsArchive2AnywhereType { get; set; }

	/// <summary>
	/// URI to the destination API server for creating email links and/or archiving.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsArchive2AnywhereUri))]
	public string? ExchangeWsArchive2AnywhereUri { get; set; }

	/// <summary>
	/// The API key issued from the destination archive system.
	/// </summary>
	[WriteOnlySecret]
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsArchive2AnywhereApiKey))]
	public string? ExchangeWsArchive2AnywhereApiKey { get; set; }

	/// <summary>
	/// The number of times to retry an HTTP call to the destination archive system.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsArchive2AnywhereRetry))]
	public int? ExchangeWsArchive2AnywhereRetry { get; set; }

	/// <summary>
	/// The amount of time to wait from the destination archive system before HTTP call times out.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsArchive2AnywhereTimeout))]
	public int? ExchangeWsArchive2AnywhereTimeout { get; set; }

	/// <summary>
	/// Gets or sets the authentication method for Exchange Web Services
	/// </summary>
	[JsonConverter(typeof(JsonStringEnumConverter))]
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.AuthenticationMethod))]
	public ExchangeWSAuthenticationMethod? AuthenticationMethod { get; set; }

	/// <summary>
	/// Gets or sets the direct Url to the users mailbox or the Exchange Server web services if using Basic Auth
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.DirectEwsUrl))]
	public string? DirectEwsUrl { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to use logged-in credentials.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.UseLoggedInCredentials))]
	public bool? UseLoggedInCredentials { get; set; }

	/// <summary>
	/// Gets or sets the credential method to be used for authentication.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.CredentialMethod))]
	public ExchangeCredentialMethod? CredentialMethod { get; set; }

	/// <summary>
	/// Gets or sets the number of retry attempts.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.RetryCount))]
	public int? RetryCount { get; set; }

	/// <summary>
	/// Gets or sets the maximum time, in milliseconds, a thread should wait before cancelling the call.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.Timeout))]
	public int? Timeout { get; set; }

	/// <summary>
	/// Gets or sets the maximum wait time while exporting Items in Milliseconds
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsMaxWaitTime))]
	public long? ExchangeWsMaxWaitTime { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to enable tracking of the mailbox exported as the anchor mailbox used for throttling.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.AnchorMailbox))]
	public bool? AnchorMailbox { get; set; }

	/// <summary>
	/// Gets or sets the SharePoint admin url URL.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.SharePointAdminUrl))]
	public string? SharePointAdminUrl { get; set; }

	/// <summary>
	/// Define the cloud environment to be used for Microsoft Graph API.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.AzureEnvironment))]
	public AzureEnvironment? AzureEnvironment { get; set; }

	/// <summary>
	/// The number of times to retry migrating a document.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.SharePointRetryCount))]
	public int? SharePointRetryCount { get; set; }

	/// <summary>
	/// Gets or sets the maximum time, in milliseconds, a thread should wait before cancelling the call.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.SharePointTimeout))]
	public int? SharePointTimeout { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to use SharePoint Hybrid.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.SharePointHybrid))]
	public bool? SharePointHybrid { get; set; }

	/// <summary>
	/// Gets or sets the SharePoint Team Site url.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.SharePointTeamSiteUrl))]
	public string? SharePointTeamSiteUrl { get; set; }

	/// <summary>
	/// Gets or sets the SharePoint Site url.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.SharePointMySitesUrl))]
	public string? SharePointMySitesUrl { get; set; }

	/// <summary>
	/// Gets or sets the sharing type for documents and emails in SharePoint.
	/// </summary>
	[JsonConverter(typeof(JsonStringEnumConverter))]
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.SharePointDocumentSharingType))]
	public DocumentEmailSharingType? SharePointDocumentSharingType { get; set; }

	/// <summary>
	/// Gets or sets the Microsoft Graph Client ID.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.MicrosoftGraphClientId))]
	public string? MicrosoftGraphClientId { get; set; }

	/// <summary>
	/// Gets or sets the Microsoft Graph Client Secret.
	/// </summary>
	[WriteOnlySecret]
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.MicrosoftGraphClientSecret))]
	public string? MicrosoftGraphClientSecret { get; set; }

	/// <summary>
	/// Define the office365 Group Email to limit the export to.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.Office365GroupEmail))]
	public string? Office365GroupEmail { get; set; }

	/// <summary>
	/// Gets or sets the maximum time, in milliseconds, a thread should wait before cancelling the call.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.MicrosoftGraphTimeout))]
	public int? MicrosoftGraphTimeout { get; set; }

	/// <summary>
	/// Gets or sets the number of retry attempts.
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.MicrosoftGraphRetryCount))]
	public int? MicrosoftGraphRetryCount { get; set; }

	/// <summary>
	/// Path to the PFX certificate file used for authentication
	/// </summary>
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.MicrosoftGraphPfxCertificatePath))]
	public string? MicrosoftGraphPfxCertificatePath { get; set; }

	/// <summary>
	/// The password for the PFX certificate
	/// </summary>
	[WriteOnlySecret]
	[DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedExport.MicrosoftGraphPfxCertificatePassword))]
	public string? MicrosoftGraphPfxCertificatePassword { get; set; }
}
