/*
 * Builds the OfficeImportAdvancedSettingsDto returned by the API from the OfficeImportAdvanced
 * domain configuration by copying each setting to the DTO property of the same name. It is the
 * reverse of OfficeImportAdvancedSettingsDtoToOfficeImportAdvancedMapper and lists the same
 * properties, only in a different order. The class keeps no state, so a single instance can map
 * any number of objects.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
/// The generic arguments fix the direction: the domain object goes in and the settings DTO comes
/// out. Because no fields are held, repeated calls with the same input give equal results.
/// </summary>
public class OfficeImportAdvancedToSettingsDtoMapper : IMappingService<OfficeImportAdvanced,
    OfficeImportAdvancedSettingsDto>
{
    /// <summary>
    /// Copies values without validation, trimming or masking. Secret-bearing settings such as
    /// AccountKey, MicrosoftGraphClientSecret and MicrosoftGraphPfxCertificatePassword therefore
    /// reach the DTO exactly as stored. A null source throws a NullReferenceException when the
    /// first property is read, so nothing is returned.
    /// </summary>
    public OfficeImportAdvancedSettingsDto Map(OfficeImportAdvanced source)
    {
        // The assignment order differs from the reverse mapper and has no effect, because every
        // line reads only from source. Any DTO property not named here keeps its type's default.
        // When checking that both mappers cover the same settings, compare the two lists by name,
        // not by position.
        return new OfficeImportAdvancedSettingsDto
        {
            DirectEwsUrl = source.DirectEwsUrl,
            AuthenticationMethod = source.AuthenticationMethod,
            UseLoggedInCredentials = source.UseLoggedInCredentials,
            CredentialMethod = source.CredentialMethod,
            RetryCount = source.RetryCount,
            Timeout = source.Timeout,
            ExchangeWsMaxWaitTime = source.ExchangeWsMaxWaitTime,
            AnchorMailbox = source.AnchorMailbox,
            SharePointAdminUrl = source.SharePointAdminUrl,
            AzureEnvironment = source.AzureEnvironment,
            SharePointRetryCount = source.SharePointRetryCount,
            SharePointTimeout = source.SharePointTimeout,
            SharePointHybrid = source.SharePointHybrid,
            SharePointTeamSiteUrl = source.SharePointTeamSiteUrl,
            SharePointMySitesUrl = source.SharePointMySitesUrl,
            MicrosoftGraphClientId = source.MicrosoftGraphClientId,
            MicrosoftGraphClientSecret = source.MicrosoftGraphClientSecret,
            Office365GroupEmail = source.Office365GroupEmail,
            MicrosoftGraphTimeout = source.MicrosoftGraphTimeout,
            MicrosoftGraphRetryCount = source.MicrosoftGraphRetryCount,
            MicrosoftGraphPfxCertificatePath = source.MicrosoftGraphPfxCertificatePath,
            MicrosoftGraphPfxCertificatePassword = source.MicrosoftGraphPfxCertificatePassword,
            SelectedExchangeVersion = source.SelectedExchangeVersion,
            AutoDiscoveryUrl = source.AutoDiscoveryUrl,
            MaxMessageSize = source.MaxMessageSize,
            TrimOversizedHeaders = source.TrimOversizedHeaders,
            UseChunkedWebRequests = source.UseChunkedWebRequests,
            Exchange2007WsTimeZone = source.Exchange2007WsTimeZone,
            Exchange2010WsTimeZone = source.Exchange2010WsTimeZone,
            StripReceivedHeaders = source.StripReceivedHeaders,
            ExchangeWsRecoverableItemsDestination = source.ExchangeWsRecoverableItemsDestination,
            NestPublic = source.NestPublic,
            NestedPublicName = source.NestedPublicName,
            SharePointProvisionOneDriveSite = source.SharePointProvisionOneDriveSite,
            SharePointProvisionSitesTimeoutCheck = source.SharePointProvisionSitesTimeoutCheck,
            SharePointTruncateFolder = source.SharePointTruncateFolder,
            SharePointPreserveFileCreatedModifiedDates = source.SharePointPreserveFileCreatedModifiedDates,
            MicrosoftGraphPageSize = source.MicrosoftGraphPageSize,
            CreateOffice365Group = source.CreateOffice365Group,
            Office365GroupTimeoutCheck = source.Office365GroupTimeoutCheck,
            RehydrateTeamsPrivateChats = source.RehydrateTeamsPrivateChats,
            AccountName = source.AccountName,
            AccountKey = source.AccountKey,
            SharePointOnlineMigrationApi = source.SharePointOnlineMigrationApi,
            SharePointOnlineMigrationApiStorage = source.SharePointOnlineMigrationApiStorage,
            MigrationApiStorageRetryBackoffSeconds = source.MigrationApiStorageRetryBackoffSeconds,
            MigrationApiStorageRetryCount = source.MigrationApiStorageRetryCount,
            OrphanedItemsFolder = source.OrphanedItemsFolder,
            SharePointDocumentMetadata = source.SharePointDocumentMetadata,
            SharePointPatchPermissions = source.SharePointPatchPermissions,
            SharePointDefaultDocumentLibraryName = source.SharePointDefaultDocumentLibraryName,
            CreateUsers = source.CreateUsers,
            PreviousDocumentVersions = source.PreviousDocumentVersions,
            PreviousDocumentVersionsEnabled = source.PreviousDocumentVersionsEnabled,
            FinalizeTeamsDirectMigration = source.FinalizeTeamsDirectMigration,
            ExportTeamChannelTabs = source.ExportTeamChannelTabs,
            MicrosoftGraphClientIdDelegated = source.MicrosoftGraphClientIdDelegated,
            Office365GroupDocumentLibraryName = source.Office365GroupDocumentLibraryName,
            OfficeAppointmentBodyType = source.OfficeAppointmentBodyType,
        };
    }
}
