/*
 * Holds a batch's advanced source-side Exchange, SharePoint and Microsoft Graph settings as
 * nullable properties. A new instance therefore has every value null, and a setting left unset
 * stays apart from false, zero or an empty string. Every property sits in the Source settings
 * section and carries two localization keys: Configuration.BaseOfficeExchangeAdvancedExport_ plus
 * the property name, and the same with _Description added. Nine properties carry
 * ConfigurationProperty to name a different Configuration property, and three carry
 * WriteOnlySecret.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The source settings of a batch that its settings page shows (BaseExchangeExportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class BaseOfficeExchangeAdvancedExport
{
    /// <summary>
    /// The localization keys are string literals holding the C# name ExportTimeZone, not
    /// Exchange2007WsExportTimeZone, so renaming the property means editing both keys by hand.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExportTimeZone", "Configuration.BaseOfficeExchangeAdvancedExport_ExportTimeZone_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("Exchange2007WsExportTimeZone")]
    public string? ExportTimeZone { get; set; }

    /// <summary>
    /// Carries no ConfigurationProperty, unlike the public folder user name below.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsIncludePublicFoldersList", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsIncludePublicFoldersList_Description")]
    [SettingsSection("Source")]
    public bool? ExchangeWsIncludePublicFoldersList { get; set; }

    /// <summary>
    /// ConfigurationProperty gives ExchangeWsPublicFolderUserNameExport, so the C# name and the
    /// Configuration name differ only by that suffix.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsPublicFolderUserName", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsPublicFolderUserName_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ExchangeWsPublicFolderUserNameExport")]
    public string? ExchangeWsPublicFolderUserName { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExportMailboxRules", "Configuration.BaseOfficeExchangeAdvancedExport_ExportMailboxRules_Description")]
    [SettingsSection("Source")]
    public bool? ExportMailboxRules { get; set; }

    /// <summary>
    /// Nullable, so a page can leave it null instead of picking one of the enum's members.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsPrimaryContactType", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsPrimaryContactType_Description")]
    [SettingsSection("Source")]
    public PrimaryContactType? ExchangeWsPrimaryContactType { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExcludeGroupGALContactAliases", "Configuration.BaseOfficeExchangeAdvancedExport_ExcludeGroupGALContactAliases_Description")]
    [SettingsSection("Source")]
    public bool? ExcludeGroupGALContactAliases { get; set; }

    /// <summary>
    /// Excluded and included item types are two separate string lists. Either may be null, and
    /// nothing in this class keeps them from naming the same type.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsExcludedItemTypes", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsExcludedItemTypes_Description")]
    [SettingsSection("Source")]
    public List<string>? ExchangeWsExcludedItemTypes { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsIncludedItemTypes", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsIncludedItemTypes_Description")]
    [SettingsSection("Source")]
    public List<string>? ExchangeWsIncludedItemTypes { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsLogExcludedItems", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsLogExcludedItems_Description")]
    [SettingsSection("Source")]
    public bool? ExchangeWsLogExcludedItems { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsMigrateSmimeUnmodified", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsMigrateSmimeUnmodified_Description")]
    [SettingsSection("Source")]
    public bool? ExchangeWsMigrateSmimeUnmodified { get; set; }

    /// <summary>
    /// Paired by name with the label below, but the two are independent properties, and this class
    /// does not require one when the other is set.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsIncludeRecoverableMailItems", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsIncludeRecoverableMailItems_Description")]
    [SettingsSection("Source")]
    public RecoverableItemsMigration? ExchangeWsIncludeRecoverableMailItems { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsRecoverableMailItemsLabel", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsRecoverableMailItemsLabel_Description")]
    [SettingsSection("Source")]
    public string? ExchangeWsRecoverableMailItemsLabel { get; set; }

    /// <summary>
    /// Holds ExtendedMapiPropertyName entries rather than plain strings, unlike the item type lists
    /// above.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExtendedMapiProperties", "Configuration.BaseOfficeExchangeAdvancedExport_ExtendedMapiProperties_Description")]
    [SettingsSection("Source")]
    public List<ExtendedMapiPropertyName>? ExtendedMapiProperties { get; set; }

    /// <summary>
    /// Delegates, signatures and out-of-office each have their own bool?, so any one can be left
    /// null while the others are set.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsDelegates", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsDelegates_Description")]
    [SettingsSection("Source")]
    public bool? ExchangeWsDelegates { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsSignatures", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsSignatures_Description")]
    [SettingsSection("Source")]
    public bool? ExchangeWsSignatures { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsOutOfOffice", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsOutOfOffice_Description")]
    [SettingsSection("Source")]
    public bool? ExchangeWsOutOfOffice { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsMigrateNonOrganizerAttendeeStatus", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsMigrateNonOrganizerAttendeeStatus_Description")]
    [SettingsSection("Source")]
    public bool? ExchangeWsMigrateNonOrganizerAttendeeStatus { get; set; }

    /// <summary>
    /// Starts the Archive2Anywhere group of five settings: type, address, API key, retry count and
    /// timeout. All are nullable, and none carries ConfigurationProperty.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsArchive2AnywhereType", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsArchive2AnywhereType_Description")]
    [SettingsSection("Source")]
    public StubArchiveType? ExchangeWsArchive2AnywhereType { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsArchive2AnywhereUri", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsArchive2AnywhereUri_Description")]
    [SettingsSection("Source")]
    public string? ExchangeWsArchive2AnywhereUri { get; set; }

    /// <summary>
    /// Marked WriteOnlySecret with no name, as are the Graph client secret and certificate password
    /// further down.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsArchive2AnywhereApiKey", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsArchive2AnywhereApiKey_Description")]
    [SettingsSection("Source")]
    [WriteOnlySecret]
    public string? ExchangeWsArchive2AnywhereApiKey { get; set; }

    /// <summary>
    /// This retry count and timeout are separate from the general RetryCount and Timeout below,
    /// which map to Export-suffixed Configuration properties.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsArchive2AnywhereRetry", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsArchive2AnywhereRetry_Description")]
    [SettingsSection("Source")]
    public int? ExchangeWsArchive2AnywhereRetry { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsArchive2AnywhereTimeout", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsArchive2AnywhereTimeout_Description")]
    [SettingsSection("Source")]
    public int? ExchangeWsArchive2AnywhereTimeout { get; set; }

    /// <summary>
    /// ExchangeWsAuthenticationMethodExport is also the name ConnectionDetailsHostedExchangeModel
    /// maps its AuthenticationMethod to on the source side.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_AuthenticationMethod", "Configuration.BaseOfficeExchangeAdvancedExport_AuthenticationMethod_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ExchangeWsAuthenticationMethodExport")]
    public ExchangeWSAuthenticationMethod? AuthenticationMethod { get; set; }

    /// <summary>
    /// Maps to ExchangeWsDirectEWSUrlExport, the same name the Office and hosted Exchange
    /// connection models use for their source-side DirectEwsUrl.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_DirectEwsUrl", "Configuration.BaseOfficeExchangeAdvancedExport_DirectEwsUrl_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ExchangeWsDirectEWSUrlExport")]
    public string? DirectEwsUrl { get; set; }

    /// <summary>
    /// A three-state bool? mapped to ExchangeWsUseLoggedInCredentialsExport, a name that no
    /// connection model in these files maps.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_UseLoggedInCredentials", "Configuration.BaseOfficeExchangeAdvancedExport_UseLoggedInCredentials_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ExchangeWsUseLoggedInCredentialsExport")]
    public bool? UseLoggedInCredentials { get; set; }

    /// <summary>
    /// Shares ExchangeWsCredentialMethodExport with the hosted Exchange connection model's
    /// CredentialMethod.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_CredentialMethod", "Configuration.BaseOfficeExchangeAdvancedExport_CredentialMethod_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ExchangeWsCredentialMethodExport")]
    public ExchangeCredentialMethod? CredentialMethod { get; set; }

    /// <summary>
    /// RetryCount and Timeout are int? values mapped to Export-suffixed names. The class sets no
    /// range, so any int, zero or negative included, can be stored.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_RetryCount", "Configuration.BaseOfficeExchangeAdvancedExport_RetryCount_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ExchangeWsRetryCountExport")]
    public int? RetryCount { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_Timeout", "Configuration.BaseOfficeExchangeAdvancedExport_Timeout_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ExchangeWsTimeoutExport")]
    public int? Timeout { get; set; }

    /// <summary>
    /// The only long here; every other number in this class is an int?.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsMaxWaitTime", "Configuration.BaseOfficeExchangeAdvancedExport_ExchangeWsMaxWaitTime_Description")]
    [SettingsSection("Source")]
    public long? ExchangeWsMaxWaitTime { get; set; }

    /// <summary>
    /// The last property with ConfigurationProperty; every property after it carries none.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_AnchorMailbox", "Configuration.BaseOfficeExchangeAdvancedExport_AnchorMailbox_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ExchangeWsAnchorMailboxExport")]
    public bool? AnchorMailbox { get; set; }

    /// <summary>
    /// Starts the SharePoint group. Its admin URL, team site URL, My Sites URL and hybrid flag
    /// share names with properties of ConnectionDetailsOfficeModel.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_SharePointAdminUrl", "Configuration.BaseOfficeExchangeAdvancedExport_SharePointAdminUrl_Description")]
    [SettingsSection("Source")]
    public string? SharePointAdminUrl { get; set; }

    /// <summary>
    /// Nullable here, while the Office connection model holds a non-nullable AzureEnvironment.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_AzureEnvironment", "Configuration.BaseOfficeExchangeAdvancedExport_AzureEnvironment_Description")]
    [SettingsSection("Source")]
    public AzureEnvironment? AzureEnvironment { get; set; }

    /// <summary>
    /// SharePoint has its own retry count and timeout, apart from the Exchange, Archive2Anywhere
    /// and Graph pairs.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_SharePointRetryCount", "Configuration.BaseOfficeExchangeAdvancedExport_SharePointRetryCount_Description")]
    [SettingsSection("Source")]
    public int? SharePointRetryCount { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_SharePointTimeout", "Configuration.BaseOfficeExchangeAdvancedExport_SharePointTimeout_Description")]
    [SettingsSection("Source")]
    public int? SharePointTimeout { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_SharePointHybrid", "Configuration.BaseOfficeExchangeAdvancedExport_SharePointHybrid_Description")]
    [SettingsSection("Source")]
    public bool? SharePointHybrid { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_SharePointTeamSiteUrl", "Configuration.BaseOfficeExchangeAdvancedExport_SharePointTeamSiteUrl_Description")]
    [SettingsSection("Source")]
    public string? SharePointTeamSiteUrl { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_SharePointMySitesUrl", "Configuration.BaseOfficeExchangeAdvancedExport_SharePointMySitesUrl_Description")]
    [SettingsSection("Source")]
    public string? SharePointMySitesUrl { get; set; }

    /// <summary>
    /// Has no counterpart among the properties of ConnectionDetailsOfficeModel.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_SharePointDocumentSharingType", "Configuration.BaseOfficeExchangeAdvancedExport_SharePointDocumentSharingType_Description")]
    [SettingsSection("Source")]
    public DocumentEmailSharingType? SharePointDocumentSharingType { get; set; }

    /// <summary>
    /// Starts the Microsoft Graph group. The client id, secret, certificate path and password share
    /// names with ConnectionDetailsOfficeModel properties.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_MicrosoftGraphClientId", "Configuration.BaseOfficeExchangeAdvancedExport_MicrosoftGraphClientId_Description")]
    [SettingsSection("Source")]
    public string? MicrosoftGraphClientId { get; set; }

    /// <summary>
    /// Marked WriteOnlySecret with no name, whereas the Office connection model's
    /// MicrosoftGraphClientSecret carries the name DelegatedPermissionsClientSecret.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_MicrosoftGraphClientSecret", "Configuration.BaseOfficeExchangeAdvancedExport_MicrosoftGraphClientSecret_Description")]
    [SettingsSection("Source")]
    [WriteOnlySecret]
    public string? MicrosoftGraphClientSecret { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_Office365GroupEmail", "Configuration.BaseOfficeExchangeAdvancedExport_Office365GroupEmail_Description")]
    [SettingsSection("Source")]
    public string? Office365GroupEmail { get; set; }

    /// <summary>
    /// The Graph timeout and retry count form a further pair, and none of the pairs in this class
    /// is tied to another.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_MicrosoftGraphTimeout", "Configuration.BaseOfficeExchangeAdvancedExport_MicrosoftGraphTimeout_Description")]
    [SettingsSection("Source")]
    public int? MicrosoftGraphTimeout { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_MicrosoftGraphRetryCount", "Configuration.BaseOfficeExchangeAdvancedExport_MicrosoftGraphRetryCount_Description")]
    [SettingsSection("Source")]
    public int? MicrosoftGraphRetryCount { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_MicrosoftGraphPfxCertificatePath", "Configuration.BaseOfficeExchangeAdvancedExport_MicrosoftGraphPfxCertificatePath_Description")]
    [SettingsSection("Source")]
    public string? MicrosoftGraphPfxCertificatePath { get; set; }

    /// <summary>
    /// The last of the three WriteOnlySecret properties; the Office connection model marks its copy
    /// with the name PfxCertificatePassword.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedExport_MicrosoftGraphPfxCertificatePassword", "Configuration.BaseOfficeExchangeAdvancedExport_MicrosoftGraphPfxCertificatePassword_Description")]
    [SettingsSection("Source")]
    [WriteOnlySecret]
    public string? MicrosoftGraphPfxCertificatePassword { get; set; }
}
