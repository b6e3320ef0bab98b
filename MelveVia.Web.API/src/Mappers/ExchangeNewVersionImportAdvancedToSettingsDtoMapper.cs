/*
 * Turns the domain's advanced Exchange import settings into the web API's advanced import settings
 * DTO by assigning each listed source property to the DTO property of the same name. Nothing is
 * converted, validated or defaulted on the way. Nulls, zeros and out-of-range numbers, such as a
 * RetryCount of 0 or a negative Timeout, arrive in the DTO exactly as they were. The class
 * implements the shared IMappingService contract for this source and destination pair and keeps no
 * state between calls.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
/// Holds no fields. Each call reads only its argument and builds a new DTO, so a result never
/// depends on earlier calls.
/// </summary>
public class ExchangeNewVersionImportAdvancedToSettingsDtoMapper : IMappingService<ExchangeNewVersionImportAdvanced,ExchangeImportAdvancedSettingsDto>
{
    /// <summary>
    /// A null source is not guarded against: the first property read dereferences it and throws
    /// NullReferenceException before any DTO exists.
    /// </summary>
    public ExchangeImportAdvancedSettingsDto Map(
        ExchangeNewVersionImportAdvanced source)
    {
        // Exchange web-service, SharePoint, Microsoft Graph and migration API storage settings all
        // travel in this one flat object. A property left out of this initializer keeps the DTO's
        // default with no compile-time or run-time error, so a new setting on the domain model
        // needs its own line here.
        ExchangeImportAdvancedSettingsDto exchangeImportAdvanced = new()
        {
            MaxMessageSize = source.MaxMessageSize,
            TrimOversizedHeaders = source.TrimOversizedHeaders,
            Exchange2007WsTimeZone = source.Exchange2007WsTimeZone,
            Exchange2010WsTimeZone = source.Exchange2010WsTimeZone,
            StripReceivedHeaders = source.StripReceivedHeaders,
            ExchangeWsRecoverableItemsDestination = source.ExchangeWsRecoverableItemsDestination,
            NestPublic = source.NestPublic,
            NestedPublicName = source.NestedPublicName,
            RetryCount = source.RetryCount,
            Timeout = source.Timeout,
            AnchorMailbox = source.AnchorMailbox,
            UseChunkedWebRequests = source.UseChunkedWebRequests,
            ExchangeWsMaxWaitTime = source.ExchangeWsMaxWaitTime,
            DirectEwsUrl = source.DirectEwsUrl,
            AuthenticationMethod = source.AuthenticationMethod,
            UseLoggedInCredentials = source.UseLoggedInCredentials,
            CredentialMethod = source.CredentialMethod,
            SharePointAdminUrl = source.SharePointAdminUrl,
            AzureEnvironment = source.AzureEnvironment,
            SharePointRetryCount = source.SharePointRetryCount,
            SharePointTimeout = source.SharePointTimeout,
            SharePointProvisionOneDriveSite = source.SharePointProvisionOneDriveSite,
            SharePointPatchPermissions = source.SharePointPatchPermissions,
            SharePointDocumentMetadata = source.SharePointDocumentMetadata,
            SharePointProvisionSitesTimeoutCheck = source.SharePointProvisionSitesTimeoutCheck,
            SharePointHybrid = source.SharePointHybrid,
            SharePointTeamSiteUrl = source.SharePointTeamSiteUrl,
            SharePointMySitesUrl = source.SharePointMySitesUrl,
            SharePointTruncateFolder = source.SharePointTruncateFolder,
            SharePointPreserveFileCreatedModifiedDates = source.SharePointPreserveFileCreatedModifiedDates,
            MicrosoftGraphClientId = source.MicrosoftGraphClientId,
            MicrosoftGraphClientIdDelegated = source.MicrosoftGraphClientIdDelegated,
            MicrosoftGraphClientSecret = source.MicrosoftGraphClientSecret,
            Office365GroupEmail = source.Office365GroupEmail,
            MicrosoftGraphTimeout = source.MicrosoftGraphTimeout,
            MicrosoftGraphRetryCount = source.MicrosoftGraphRetryCount,
            MicrosoftGraphPageSize = source.MicrosoftGraphPageSize,
            Office365GroupTimeoutCheck = source.Office365GroupTimeoutCheck,
            SharePointOnlineMigrationApi = source.SharePointOnlineMigrationApi,
            SharePointOnlineMigrationApiStorage = source.SharePointOnlineMigrationApiStorage,
            MigrationApiStorageRetryBackoffSeconds = source.MigrationApiStorageRetryBackoffSeconds,
            MigrationApiStorageRetryCount = source.MigrationApiStorageRetryCount,
            AccountName = source.AccountName,
            AccountKey = source.AccountKey,
            MicrosoftGraphPfxCertificatePath = source.MicrosoftGraphPfxCertificatePath,
            SharePointDefaultDocumentLibraryName = source.SharePointDefaultDocumentLibraryName,
            Office365GroupDocumentLibraryName = source.Office365GroupDocumentLibraryName,
            MicrosoftGraphPfxCertificatePassword = source.MicrosoftGraphPfxCertificatePassword,
            OfficeAppointmentBodyType = source.OfficeAppointmentBodyType,
            OrphanedItemsFolder = source.OrphanedItemsFolder,
            CreateUsers = source.CreateUsers
        };

        // Reference-typed values are the same instances the source holds, since plain assignment
        // copies references, so a later change made inside such a value shows through both
        // objects.
        return exchangeImportAdvanced;
    }
}
