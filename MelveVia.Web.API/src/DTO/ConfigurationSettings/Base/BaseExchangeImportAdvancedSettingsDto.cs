/*
 * Holds the import options for Exchange, SharePoint and Microsoft Graph as a settings payload.
 * Every property is nullable and carries a DomainSettingsMap attribute that names a member of
 * BaseOfficeExchangeAdvancedImport, and the class-level attribute names that domain type itself.
 * The member names are given through nameof, so renaming or removing a domain member breaks the
 * build here instead of silently dropping the mapping. Five properties are read and written
 * through JsonStringEnumConverter. The class has no logic and no shared state, and the Exchange
 * destination DTO derives from it with its own type mapping.
 */
namespace MelveVia.Web.API.DTO.ConfigurationSettings.Base;

using System.Text.Json.Serialization;
using ObbeNo.Domain.Attributes;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.Common;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The type-level mapping ties this DTO to the domain class whose member names the property
/// attributes reference. A subclass that maps to another domain type restates this attribute with
/// its own type and inherits properties whose attributes still name
/// BaseOfficeExchangeAdvancedImport members.
/// </summary>
[DomainSettingsMap(typeof(BaseOfficeExchangeAdvancedImport))]
public class BaseExchangeImportAdvancedSettingsDto
{
    /// <summary>
    /// Each property is nullable, so a field missing from incoming JSON stays null rather than
    /// taking the type's default. For example, an omitted MaxMessageSize is null, not 0. What a
    /// null means once mapped is decided outside this type.
    /// </summary>
    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.MaxMessageSize))]
    public int? MaxMessageSize { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.TrimOversizedHeaders))]
    public bool? TrimOversizedHeaders { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.UseChunkedWebRequests))]
    public bool? UseChunkedWebRequests { get; set; }

    /// <summary>
    /// JsonStringEnumConverter makes this value travel as its enum member name rather than its
    /// number. DomainSettingsMapAttribute is the same attribute as DomainSettingsMap, because C#
    /// lets the Attribute suffix be dropped.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMapAttribute(nameof(BaseOfficeExchangeAdvancedImport.Exchange2007WsTimeZone))]
    public StandardTimeZone? Exchange2007WsTimeZone { get; set; }

    /// <summary>
    /// Unlike the 2007 setting, this time zone is a plain string, so the type accepts any text. The
    /// DropdownOptions marker with WindowsTz is the only thing that links it to a set of choices.
    /// </summary>
    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.Exchange2010WsTimeZone))]
    [DropdownOptions(DropdownOptionsType.WindowsTz)]
    public string? Exchange2010WsTimeZone { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.StripReceivedHeaders))]
    public bool? StripReceivedHeaders { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMapAttribute(nameof(BaseOfficeExchangeAdvancedImport.ExchangeWsRecoverableItemsDestination))]
    public RecoverableItemsDestination? ExchangeWsRecoverableItemsDestination { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.NestPublic))]
    public bool? NestPublic { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.NestedPublicName))]
    public string? NestedPublicName { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.SharePointProvisionOneDriveSite))]
    public bool? SharePointProvisionOneDriveSite { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.SharePointProvisionSitesTimeoutCheck))]
    public int? SharePointProvisionSitesTimeoutCheck { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.SharePointTruncateFolder))]
    public bool? SharePointTruncateFolder { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.SharePointPreserveFileCreatedModifiedDates))]
    public bool? SharePointPreserveFileCreatedModifiedDates { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.MicrosoftGraphPageSize))]
    public int? MicrosoftGraphPageSize { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.Office365GroupTimeoutCheck))]
    public int? Office365GroupTimeoutCheck { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.AccountName))]
    public string? AccountName { get; set; }

    /// <summary>
    /// This is one of three members marked WriteOnlySecret, along with MicrosoftGraphClientSecret
    /// and MicrosoftGraphPfxCertificatePassword. That marker is separate from the mapping
    /// attribute, so a new setting meant to be handled the same way needs both.
    /// </summary>
    [WriteOnlySecret]
    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.AccountKey))]
    public string? AccountKey { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.SharePointOnlineMigrationApi))]
    public bool? SharePointOnlineMigrationApi { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMapAttribute(nameof(BaseOfficeExchangeAdvancedImport.SharePointOnlineMigrationApiStorage))]
    public SharePointMigrationApiStorage? SharePointOnlineMigrationApiStorage { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.MigrationApiStorageRetryBackoffSeconds))]
    public int? MigrationApiStorageRetryBackoffSeconds { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.MigrationApiStorageRetryCount))]
    public int? MigrationApiStorageRetryCount { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.OrphanedItemsFolder))]
    public string? OrphanedItemsFolder { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.SharePointDocumentMetadata))]
    public bool? SharePointDocumentMetadata { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.SharePointPatchPermissions))]
    public bool? SharePointPatchPermissions { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.SharePointDefaultDocumentLibraryName))]
    public string? SharePointDefaultDocumentLibraryName { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.MicrosoftGraphClientIdDelegated))]
    public string? MicrosoftGraphClientIdDelegated { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.Office365GroupDocumentLibraryName))]
    public string? Office365GroupDocumentLibraryName { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMapAttribute(nameof(BaseOfficeExchangeAdvancedImport.OfficeAppointmentBodyType))]
    public OfficeAppointmentBodyType? OfficeAppointmentBodyType { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMapAttribute(nameof(BaseOfficeExchangeAdvancedImport.AuthenticationMethod))]
    public ExchangeWSAuthenticationMethod? AuthenticationMethod { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.DirectEwsUrl))]
    public string? DirectEwsUrl { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.UseLoggedInCredentials))]
    public bool? UseLoggedInCredentials { get; set; }

    /// <summary>
    /// No JsonStringEnumConverter is attached here, and none is attached to AzureEnvironment below.
    /// These values therefore take whatever JSON form the serializer options in use give their
    /// types.
    /// </summary>
    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.CredentialMethod))]
    public ExchangeCredentialMethod? CredentialMethod { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.RetryCount))]
    public int? RetryCount { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.Timeout))]
    public int? Timeout { get; set; }

    /// <summary>
    /// This wait time is a long, unlike the int timeouts and retry counts. A JSON number such as
    /// 3000000000 reads fine here but would fail to deserialize into Timeout.
    /// </summary>
    [DomainSettingsMapAttribute(nameof(BaseOfficeExchangeAdvancedImport.ExchangeWsMaxWaitTime))]
    public long? ExchangeWsMaxWaitTime { get; set; }

    [DomainSettingsMapAttribute(nameof(BaseOfficeExchangeAdvancedImport.AnchorMailbox))]
    public bool? AnchorMailbox { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.SharePointAdminUrl))]
    public string? SharePointAdminUrl { get; set; }

    [DomainSettingsMapAttribute(nameof(BaseOfficeExchangeAdvancedImport.AzureEnvironment))]
    public AzureEnvironment? AzureEnvironment { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.SharePointRetryCount))]
    public int? SharePointRetryCount { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.SharePointTimeout))]
    public int? SharePointTimeout { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.SharePointHybrid))]
    public bool? SharePointHybrid { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.SharePointTeamSiteUrl))]
    public string? SharePointTeamSiteUrl { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.SharePointMySitesUrl))]
    public string? SharePointMySitesUrl { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.MicrosoftGraphClientId))]
    public string? MicrosoftGraphClientId { get; set; }

    [WriteOnlySecret]
    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.MicrosoftGraphClientSecret))]
    public string? MicrosoftGraphClientSecret { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.Office365GroupEmail))]
    public string? Office365GroupEmail { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.MicrosoftGraphTimeout))]
    public int? MicrosoftGraphTimeout { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.MicrosoftGraphRetryCount))]
    public int? MicrosoftGraphRetryCount { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.MicrosoftGraphPfxCertificatePath))]
    public string? MicrosoftGraphPfxCertificatePath { get; set; }

    /// <summary>
    /// Nothing in this type checks that the certificate path and this password are supplied
    /// together. Either one can be null or empty independently and is passed on as given.
    /// </summary>
    [WriteOnlySecret]
    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.MicrosoftGraphPfxCertificatePassword))]
    public string? MicrosoftGraphPfxCertificatePassword { get; set; }

    [DomainSettingsMap(nameof(BaseOfficeExchangeAdvancedImport.CreateUsers))]
    public bool? CreateUsers { get; set; }
}
