/*
 * Turns the stored OfficeImportAdvanced configuration into the OfficeImportAdvancedSettingsDto
 * used for advanced Office import settings, copying each listed setting one-for-one under the same
 * property name. The class is an IMappingService implementation with a single Map method and no
 * state, so calls can run in any order with no setup. OfficeImportAdvancedToSettingsDtoMapper
 * assigns the same set of properties in the opposite direction, so the two lists must stay in step
 * for a setting to survive a trip from DTO to domain model and back.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
/// The generic arguments fix the direction: a settings DTO goes in and a newly created
/// OfficeImportAdvanced comes out. The class has no fields, so the result depends only on the
/// argument passed to Map.
/// </summary>
public class OfficeImportAdvancedSettingsDtoToOfficeImportAdvancedMapper
    : IMappingService<OfficeImportAdvancedSettingsDto, OfficeImportAdvanced>
{
    /// <summary>
    /// Performs no checks and no conversions. Values pass through exactly as given, including empty
    /// strings, zero retry counts and timeouts, and credential fields such as AccountKey,
    /// MicrosoftGraphClientSecret and MicrosoftGraphPfxCertificatePassword. A null source throws a
    /// NullReferenceException at the first property read, so no partly filled object is returned.
    /// </summary>
    public OfficeImportAdvanced Map(OfficeImportAdvancedSettingsDto source)
    {
        // Each assignment reads only from source, so the order of the lines has no effect on the
        // result. A property of OfficeImportAdvanced that is left out of this initializer keeps
        // whatever default its type gives it. Adding a setting therefore means adding a line here
        // and in the reverse mapper, otherwise the value entered in the DTO is dropped before it
        // reaches the domain model.
        return new OfficeImportAdvanced
        {
            CreateOffice365Group = source.CreateOffice365Group,
            RehydrateTeamsPrivateChats = source.RehydrateTeamsPrivateChats,
            OfficeAppointmentBodyType = source.OfficeAppointmentBodyType,
            SelectedExchangeVersion = source.SelectedExchangeVersion,
            AutoDiscoveryUrl = source.AutoDiscoveryUrl,
            MaxMessageSize = source.MaxMessageSize,
            TrimOversizedHeaders = source.TrimOversizedHeaders,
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
            Exchange2007WsTimeZone = source.Exchange2007WsTimeZone,
            Exchange2010WsTimeZone = source.Exchange2010WsTimeZone,
            StripReceivedHeaders = source.StripReceivedHeaders,
            ExchangeWsRecoverableItemsDestination = source.ExchangeWsRecoverableItemsDestination,
            NestPublic = source.NestPublic,
            NestedPublicName = source.NestedPublicName,
            RetryCount = source.RetryCount,
            Timeout = source.Timeout,
            AnchorMailbox = source.AnchorMailbox,
            SharePointProvisionOneDriveSite = source.SharePointProvisionOneDriveSite,
            SharePointProvisionSitesTimeoutCheck = source.SharePointProvisionSitesTimeoutCheck,
            SharePointHybrid = source.SharePointHybrid,
            SharePointTeamSiteUrl = source.SharePointTeamSiteUrl,
            SharePointMySitesUrl = source.SharePointMySitesUrl,
            AccountName = source.AccountName,
            AccountKey = source.AccountKey,
            SharePointOnlineMigrationApi = source.SharePointOnlineMigrationApi,
            SharePointOnlineMigrationApiStorage = source.SharePointOnlineMigrationApiStorage,
            MigrationApiStorageRetryBackoffSeconds = source.MigrationApiStorageRetryBackoffSeconds,
            MigrationApiStorageRetryCount = source.MigrationApiStorageRetryCount,
            OrphanedItemsFolder = source.OrphanedItemsFolder,
            SharePointDocumentMetadata = source.SharePointDocumentMetadata,
            SharePointTruncateFolder = source.SharePointTruncateFolder,
            SharePointPreserveFileCreatedModifiedDates = source.SharePointPreserveFileCreatedModifiedDates,
            SharePointDefaultDocumentLibraryName = source.SharePointDefaultDocumentLibraryName,
            SharePointPatchPermissions = source.SharePointPatchPermissions,
            CreateUsers = source.CreateUsers,
            Office365GroupEmail = source.Office365GroupEmail,
            Office365GroupTimeoutCheck = source.Office365GroupTimeoutCheck,
            Office365GroupDocumentLibraryName = source.Office365GroupDocumentLibraryName,
            MicrosoftGraphClientId = source.MicrosoftGraphClientId,
            MicrosoftGraphClientIdDelegated = source.MicrosoftGraphClientIdDelegated,
            MicrosoftGraphClientSecret = source.MicrosoftGraphClientSecret,
            MicrosoftGraphTimeout = source.MicrosoftGraphTimeout,
            MicrosoftGraphPageSize = source.MicrosoftGraphPageSize,
            MicrosoftGraphRetryCount = source.MicrosoftGraphRetryCount,
            MicrosoftGraphPfxCertificatePath = source.MicrosoftGraphPfxCertificatePath,
            MicrosoftGraphPfxCertificatePassword = source.MicrosoftGraphPfxCertificatePassword,
            PreviousDocumentVersions = source.PreviousDocumentVersions,
            PreviousDocumentVersionsEnabled = source.PreviousDocumentVersionsEnabled,
            FinalizeTeamsDirectMigration = source.FinalizeTeamsDirectMigration,
            ExportTeamChannelTabs = source.ExportTeamChannelTabs,
        };
    }
}
