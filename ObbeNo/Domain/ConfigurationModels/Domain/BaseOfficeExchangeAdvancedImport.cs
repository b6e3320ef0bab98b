/*
 * Holds a batch's destination-side advanced settings as plain auto-properties with no logic, so
 * code that binds the settings page reads and writes them through their attributes. Every property
 * carries a Localization pair, a name key and its _Description twin, and every one sits in the
 * Destination settings section. Seventeen add a ConfigurationProperty key that differs from the
 * property name, so for those the attribute string, not the C# name, decides the stored key. The
 * rest bind by their own names. Every property is declared nullable, and three secret values are
 * marked WriteOnlySecret.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The destination settings of a batch that its settings page shows (BaseExchangeImportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class BaseOfficeExchangeAdvancedImport
{
    /// <summary>
    /// Binds to ExchangeWsMaxMessageSize rather than to MaxMessageSize. As an int? it can be left
    /// unset, which is distinct from an explicit 0.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_MaxMessageSize", "Configuration.BaseOfficeExchangeAdvancedImport_MaxMessageSize_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeWsMaxMessageSize")]
    public int? MaxMessageSize { get; set; }

    /// <summary>
    /// Keyed as ExchangeWsTrimOversizedHeaders. A bool? has three states (true, false and unset),
    /// so code reading it must handle null as well as false.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_TrimOversizedHeaders", "Configuration.BaseOfficeExchangeAdvancedImport_TrimOversizedHeaders_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeWsTrimOversizedHeaders")]
    public bool? TrimOversizedHeaders { get; set; }

    /// <summary>
    /// The key is ExchangeUseChunkedWebRequests, the only key here starting with Exchange that
    /// lacks the Ws segment. Copying the pattern of the other Exchange keys would therefore point
    /// at a different key.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_UseChunkedWebRequests", "Configuration.BaseOfficeExchangeAdvancedImport_UseChunkedWebRequests_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeUseChunkedWebRequests")]
    public bool? UseChunkedWebRequests { get; set; }

    /// <summary>
    /// Has no ConfigurationProperty, so its key is its own name. It takes a StandardTimeZone value,
    /// while Exchange2010WsTimeZone below is free text, so one cannot be copied into the other
    /// without conversion.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_Exchange2007WsTimeZone", "Configuration.BaseOfficeExchangeAdvancedImport_Exchange2007WsTimeZone_Description")]
    [SettingsSection("Destination")]
    public StandardTimeZone? Exchange2007WsTimeZone { get; set; }

    /// <summary>
    /// Held as plain text, so nothing in this class checks that the string names a real time zone.
    /// An empty string and null stay separate values.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_Exchange2010WsTimeZone", "Configuration.BaseOfficeExchangeAdvancedImport_Exchange2010WsTimeZone_Description")]
    [SettingsSection("Destination")]
    public string? Exchange2010WsTimeZone { get; set; }

    /// <summary>
    /// Keyed as ExchangeWsStripReceivedHeaders. Like the header-trimming switch above, it is a
    /// three-state bool?.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_StripReceivedHeaders", "Configuration.BaseOfficeExchangeAdvancedImport_StripReceivedHeaders_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeWsStripReceivedHeaders")]
    public bool? StripReceivedHeaders { get; set; }

    /// <summary>
    /// The property name already carries the ExchangeWs prefix, so it binds to its key without a
    /// ConfigurationProperty.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_ExchangeWsRecoverableItemsDestination", "Configuration.BaseOfficeExchangeAdvancedImport_ExchangeWsRecoverableItemsDestination_Description")]
    [SettingsSection("Destination")]
    public RecoverableItemsDestination? ExchangeWsRecoverableItemsDestination { get; set; }

    /// <summary>
    /// Keyed as ExchangeWsNestPublic. This switch and NestedPublicName below are independent
    /// properties, and nothing here requires one to be set when the other is.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_NestPublic", "Configuration.BaseOfficeExchangeAdvancedImport_NestPublic_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeWsNestPublic")]
    public bool? NestPublic { get; set; }

    /// <summary>
    /// Keyed as ExchangeWsNestedPublicName. Null and an empty string remain distinct values.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_NestedPublicName", "Configuration.BaseOfficeExchangeAdvancedImport_NestedPublicName_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeWsNestedPublicName")]
    public string? NestedPublicName { get; set; }

    /// <summary>
    /// None of the properties whose names start with SharePoint carries ConfigurationProperty.
    /// Their keys are their own names, so renaming any of them changes the key it binds to.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointProvisionOneDriveSite", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointProvisionOneDriveSite_Description")]
    [SettingsSection("Destination")]
    public bool? SharePointProvisionOneDriveSite { get; set; }

    /// <summary>
    /// A plain int? with no range set in this class, so 0 or a negative value passes through as
    /// given.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointProvisionSitesTimeoutCheck", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointProvisionSitesTimeoutCheck_Description")]
    [SettingsSection("Destination")]
    public int? SharePointProvisionSitesTimeoutCheck { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointTruncateFolder", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointTruncateFolder_Description")]
    [SettingsSection("Destination")]
    public bool? SharePointTruncateFolder { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointPreserveFileCreatedModifiedDates", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointPreserveFileCreatedModifiedDates_Description")]
    [SettingsSection("Destination")]
    public bool? SharePointPreserveFileCreatedModifiedDates { get; set; }

    /// <summary>
    /// Like every MicrosoftGraph-named property here, it binds by its own name and has no bounds
    /// applied.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphPageSize", "Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphPageSize_Description")]
    [SettingsSection("Destination")]
    public int? MicrosoftGraphPageSize { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_Office365GroupTimeoutCheck", "Configuration.BaseOfficeExchangeAdvancedImport_Office365GroupTimeoutCheck_Description")]
    [SettingsSection("Destination")]
    public int? Office365GroupTimeoutCheck { get; set; }

    /// <summary>
    /// Keyed as SharePointOnlineMigrationApiStorageAccountName, so despite its short name it
    /// belongs with the SharePointOnlineMigrationApi settings. AccountKey below is its counterpart.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_AccountName", "Configuration.BaseOfficeExchangeAdvancedImport_AccountName_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("SharePointOnlineMigrationApiStorageAccountName")]
    public string? AccountName { get; set; }

    /// <summary>
    /// Keyed as SharePointOnlineMigrationApiStorageAccountKey and marked WriteOnlySecret. It is one
    /// of three properties with that mark, along with MicrosoftGraphClientSecret and
    /// MicrosoftGraphPfxCertificatePassword.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_AccountKey", "Configuration.BaseOfficeExchangeAdvancedImport_AccountKey_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("SharePointOnlineMigrationApiStorageAccountKey")]
    [WriteOnlySecret]
    public string? AccountKey { get; set; }

    /// <summary>
    /// Binds by its own name. AccountName, AccountKey and the two MigrationApiStorage retry
    /// properties sit under longer SharePointOnlineMigrationApiStorage keys instead.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointOnlineMigrationApi", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointOnlineMigrationApi_Description")]
    [SettingsSection("Destination")]
    public bool? SharePointOnlineMigrationApi { get; set; }

    /// <summary>
    /// Its type, SharePointMigrationApiStorage, lacks the Online segment that both the property
    /// name and its key include.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointOnlineMigrationApiStorage", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointOnlineMigrationApiStorage_Description")]
    [SettingsSection("Destination")]
    public SharePointMigrationApiStorage? SharePointOnlineMigrationApiStorage { get; set; }

    /// <summary>
    /// Keyed as SharePointOnlineMigrationApiStorageRetryBackoffSeconds. The value is a plain int?
    /// that this class never converts, so the unit appears only in the key name.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_MigrationApiStorageRetryBackoffSeconds", "Configuration.BaseOfficeExchangeAdvancedImport_MigrationApiStorageRetryBackoffSeconds_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("SharePointOnlineMigrationApiStorageRetryBackoffSeconds")]
    public int? MigrationApiStorageRetryBackoffSeconds { get; set; }

    /// <summary>
    /// Keyed as SharePointOnlineMigrationApiStorageRetryCount. It is separate from
    /// SharePointRetryCount, MicrosoftGraphRetryCount and the Exchange RetryCount, so each of these
    /// four retry counts is set independently.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_MigrationApiStorageRetryCount", "Configuration.BaseOfficeExchangeAdvancedImport_MigrationApiStorageRetryCount_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("SharePointOnlineMigrationApiStorageRetryCount")]
    public int? MigrationApiStorageRetryCount { get; set; }

    /// <summary>
    /// A free string bound by its own name. Nothing here checks its form, so null, empty and any
    /// text are all held as given.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_OrphanedItemsFolder", "Configuration.BaseOfficeExchangeAdvancedImport_OrphanedItemsFolder_Description")]
    [SettingsSection("Destination")]
    public string? OrphanedItemsFolder { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointDocumentMetadata", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointDocumentMetadata_Description")]
    [SettingsSection("Destination")]
    public bool? SharePointDocumentMetadata { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointPatchPermissions", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointPatchPermissions_Description")]
    [SettingsSection("Destination")]
    public bool? SharePointPatchPermissions { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointDefaultDocumentLibraryName", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointDefaultDocumentLibraryName_Description")]
    [SettingsSection("Destination")]
    public string? SharePointDefaultDocumentLibraryName { get; set; }

    /// <summary>
    /// MicrosoftGraphClientIdDelegated and MicrosoftGraphClientId further down are separate keys,
    /// so setting one leaves the other untouched.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphClientIdDelegated", "Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphClientIdDelegated_Description")]
    [SettingsSection("Destination")]
    public string? MicrosoftGraphClientIdDelegated { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_Office365GroupDocumentLibraryName", "Configuration.BaseOfficeExchangeAdvancedImport_Office365GroupDocumentLibraryName_Description")]
    [SettingsSection("Destination")]
    public string? Office365GroupDocumentLibraryName { get; set; }

    /// <summary>
    /// The property shares its name with its type, which C# allows. Inside this class the bare name
    /// is resolved by context to either the type or the property.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_OfficeAppointmentBodyType", "Configuration.BaseOfficeExchangeAdvancedImport_OfficeAppointmentBodyType_Description")]
    [SettingsSection("Destination")]
    public OfficeAppointmentBodyType? OfficeAppointmentBodyType { get; set; }

    /// <summary>
    /// Keyed as ExchangeWsAuthenticationMethod. Its type is spelled ExchangeWSAuthenticationMethod,
    /// with an uppercase WS.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_AuthenticationMethod", "Configuration.BaseOfficeExchangeAdvancedImport_AuthenticationMethod_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeWsAuthenticationMethod")]
    public ExchangeWSAuthenticationMethod? AuthenticationMethod { get; set; }

    /// <summary>
    /// Keyed as ExchangeWsDirectEWSUrl, with EWS in capitals while the property writes Ews. The
    /// attribute string, not the property's spelling, is the key.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_DirectEwsUrl", "Configuration.BaseOfficeExchangeAdvancedImport_DirectEwsUrl_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeWsDirectEWSUrl")]
    public string? DirectEwsUrl { get; set; }

    /// <summary>
    /// Keyed as ExchangeWsUseLoggedInCredentials. It and CredentialMethod below are stored apart,
    /// and nothing in this class reconciles the two.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_UseLoggedInCredentials", "Configuration.BaseOfficeExchangeAdvancedImport_UseLoggedInCredentials_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeWsUseLoggedInCredentials")]
    public bool? UseLoggedInCredentials { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_CredentialMethod", "Configuration.BaseOfficeExchangeAdvancedImport_CredentialMethod_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeWsCredentialMethod")]
    public ExchangeCredentialMethod? CredentialMethod { get; set; }

    /// <summary>
    /// Keyed as ExchangeWsRetryCount, so this unqualified RetryCount is the Exchange one, not the
    /// SharePoint or Microsoft Graph count further down.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_RetryCount", "Configuration.BaseOfficeExchangeAdvancedImport_RetryCount_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeWsRetryCount")]
    public int? RetryCount { get; set; }

    /// <summary>
    /// Keyed as ExchangeWsTimeout, the Exchange counterpart of SharePointTimeout and
    /// MicrosoftGraphTimeout. No unit is stated anywhere in the class.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_Timeout", "Configuration.BaseOfficeExchangeAdvancedImport_Timeout_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeWsTimeout")]
    public int? Timeout { get; set; }

    /// <summary>
    /// The only long? in the class, so it can hold values beyond int's limit of 2,147,483,647. It
    /// has no ConfigurationProperty and binds by its own name.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_ExchangeWsMaxWaitTime", "Configuration.BaseOfficeExchangeAdvancedImport_ExchangeWsMaxWaitTime_Description")]
    [SettingsSection("Destination")]
    public long? ExchangeWsMaxWaitTime { get; set; }

    /// <summary>
    /// Keyed as ExchangeWsAnchorMailbox. Despite its noun-like name it is a bool?, a switch rather
    /// than an address.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_AnchorMailbox", "Configuration.BaseOfficeExchangeAdvancedImport_AnchorMailbox_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeWsAnchorMailbox")]
    public bool? AnchorMailbox { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointAdminUrl", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointAdminUrl_Description")]
    [SettingsSection("Destination")]
    public string? SharePointAdminUrl { get; set; }

    /// <summary>
    /// As with OfficeAppointmentBodyType, the property and its type share one name.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_AzureEnvironment", "Configuration.BaseOfficeExchangeAdvancedImport_AzureEnvironment_Description")]
    [SettingsSection("Destination")]
    public AzureEnvironment? AzureEnvironment { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointRetryCount", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointRetryCount_Description")]
    [SettingsSection("Destination")]
    public int? SharePointRetryCount { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointTimeout", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointTimeout_Description")]
    [SettingsSection("Destination")]
    public int? SharePointTimeout { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointHybrid", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointHybrid_Description")]
    [SettingsSection("Destination")]
    public bool? SharePointHybrid { get; set; }

    /// <summary>
    /// SharePointTeamSiteUrl and SharePointMySitesUrl below are free strings. Nothing here parses
    /// them as URLs, so a malformed value is held as is.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointTeamSiteUrl", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointTeamSiteUrl_Description")]
    [SettingsSection("Destination")]
    public string? SharePointTeamSiteUrl { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_SharePointMySitesUrl", "Configuration.BaseOfficeExchangeAdvancedImport_SharePointMySitesUrl_Description")]
    [SettingsSection("Destination")]
    public string? SharePointMySitesUrl { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphClientId", "Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphClientId_Description")]
    [SettingsSection("Destination")]
    public string? MicrosoftGraphClientId { get; set; }

    /// <summary>
    /// Marked WriteOnlySecret, as is the certificate password below. The client ID above carries no
    /// such mark.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphClientSecret", "Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphClientSecret_Description")]
    [SettingsSection("Destination")]
    [WriteOnlySecret]
    public string? MicrosoftGraphClientSecret { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_Office365GroupEmail", "Configuration.BaseOfficeExchangeAdvancedImport_Office365GroupEmail_Description")]
    [SettingsSection("Destination")]
    public string? Office365GroupEmail { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphTimeout", "Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphTimeout_Description")]
    [SettingsSection("Destination")]
    public int? MicrosoftGraphTimeout { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphRetryCount", "Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphRetryCount_Description")]
    [SettingsSection("Destination")]
    public int? MicrosoftGraphRetryCount { get; set; }

    /// <summary>
    /// The certificate path is an ordinary string setting, while its password below is marked
    /// WriteOnlySecret. The two are separate keys.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphPfxCertificatePath", "Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphPfxCertificatePath_Description")]
    [SettingsSection("Destination")]
    public string? MicrosoftGraphPfxCertificatePath { get; set; }

    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphPfxCertificatePassword", "Configuration.BaseOfficeExchangeAdvancedImport_MicrosoftGraphPfxCertificatePassword_Description")]
    [SettingsSection("Destination")]
    [WriteOnlySecret]
    public string? MicrosoftGraphPfxCertificatePassword { get; set; }

    /// <summary>
    /// As a bool?, its unset state differs from an explicit false.
    /// </summary>
    [Localization("Configuration.BaseOfficeExchangeAdvancedImport_CreateUsers", "Configuration.BaseOfficeExchangeAdvancedImport_CreateUsers_Description")]
    [SettingsSection("Destination")]
    public bool? CreateUsers { get; set; }
}
