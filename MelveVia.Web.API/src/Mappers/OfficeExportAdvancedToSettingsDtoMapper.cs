/*
 * Builds the outgoing settings DTO from an OfficeExportAdvanced domain object by copying every
 * property straight across, with no fallbacks, conversion or filtering. Map is the only entry
 * point, it creates a new DTO on each call and keeps no state. It is the reverse of the
 * DTO-to-domain mapper, but it does not replace nulls, so whatever the domain object holds is
 * exactly what the caller receives.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
/// Each DTO property is assigned from the domain property of the same name. A setting added to both
/// types must be added here and to the DTO-to-domain mapper, or it is silently lost in that
/// direction.
/// </summary>
public class OfficeExportAdvancedToSettingsDtoMapper : IMappingService<OfficeExportAdvanced, OfficeExportAdvancedSettingsDto>
{
    /// <summary>
    /// No dependencies and no fields, so a single instance can be reused freely.
    /// </summary>
    public OfficeExportAdvancedToSettingsDtoMapper()
    {
    }

    /// <summary>
    /// A null source throws NullReferenceException on the first property read. The client secret,
    /// account key and certificate password are copied into the DTO as they are, like every other
    /// field, so whatever the domain object stores for them reaches the caller of this mapper.
    /// </summary>
    public OfficeExportAdvancedSettingsDto Map(OfficeExportAdvanced source)
    {
        // Assignment order is irrelevant, because each line reads one domain property and writes
        // one DTO property. ExportMailboxRules appears last here but first among its group in the
        // other mapper with no effect. A domain value of 0 or false stays 0 or false in the DTO
        // rather than becoming null.
        return new OfficeExportAdvancedSettingsDto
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
            ExchangeWsIncludePublicFoldersList = source.ExchangeWsIncludePublicFoldersList,
            ExchangeWsPublicFolderUserName = source.ExchangeWsPublicFolderUserName,
            MicrosoftGraphClientId = source.MicrosoftGraphClientId,
            MicrosoftGraphClientSecret = source.MicrosoftGraphClientSecret,
            Office365GroupEmail = source.Office365GroupEmail,
            MicrosoftGraphTimeout = source.MicrosoftGraphTimeout,
            MicrosoftGraphRetryCount = source.MicrosoftGraphRetryCount,
            MicrosoftGraphPfxCertificatePath = source.MicrosoftGraphPfxCertificatePath,
            MicrosoftGraphPfxCertificatePassword = source.MicrosoftGraphPfxCertificatePassword,
            ExportTimeZone = source.ExportTimeZone,
            SelectedExchangeVersion = source.SelectedExchangeVersion,
            AutoDiscoveryUrl = source.AutoDiscoveryUrl,
            ExportChannelMessageType = source.ExportChannelMessageType,
            ExportTeamsPlanner = source.ExportTeamsPlanner,
            TeamsApiLicensingModel = source.TeamsApiLicensingModel,
            MicrosoftGraphPageSize = source.MicrosoftGraphPageSize,
            AccountName = source.AccountName,
            AccountKey = source.AccountKey,
            SharePointOnlineMigrationApi = source.SharePointOnlineMigrationApi,
            MigrationApiStorageRetryBackoffSeconds = source.MigrationApiStorageRetryBackoffSeconds,
            MigrationApiStorageRetryCount = source.MigrationApiStorageRetryCount,
            SharePointDefaultDocumentLibraryName = source.SharePointDefaultDocumentLibraryName,
            TeamsDirectMigration = source.TeamsDirectMigration,
            ExportTeamChannelTabs = source.ExportTeamChannelTabs,
            FinalizeTeamsDirectMigration = source.FinalizeTeamsDirectMigration,
            ExchangeWsPrimaryContactType = source.ExchangeWsPrimaryContactType,
            ExcludeGroupGALContactAliases = source.ExcludeGroupGALContactAliases,
            ExchangeWsExcludedItemTypes = source.ExchangeWsExcludedItemTypes,
            ExchangeWsIncludedItemTypes = source.ExchangeWsIncludedItemTypes,
            ExchangeWsLogExcludedItems = source.ExchangeWsLogExcludedItems,
            ExchangeWsMigrateSmimeUnmodified = source.ExchangeWsMigrateSmimeUnmodified,
            ExchangeWsIncludeRecoverableMailItems = source.ExchangeWsIncludeRecoverableMailItems,
            ExchangeWsRecoverableMailItemsLabel = source.ExchangeWsRecoverableMailItemsLabel,
            ExtendedMapiProperties = source.ExtendedMapiProperties,
            ExchangeWsDelegates = source.ExchangeWsDelegates,
            ExchangeWsSignatures = source.ExchangeWsSignatures,
            ExchangeWsOutOfOffice = source.ExchangeWsOutOfOffice,
            ExchangeWsMigrateNonOrganizerAttendeeStatus = source.ExchangeWsMigrateNonOrganizerAttendeeStatus,
            ExchangeWsArchive2AnywhereType = source.ExchangeWsArchive2AnywhereType,
            ExchangeWsArchive2AnywhereUri = source.ExchangeWsArchive2AnywhereUri,
            ExchangeWsArchive2AnywhereApiKey = source.ExchangeWsArchive2AnywhereApiKey,
            ExchangeWsArchive2AnywhereRetry = source.ExchangeWsArchive2AnywhereRetry,
            ExchangeWsArchive2AnywhereTimeout = source.ExchangeWsArchive2AnywhereTimeout,
            SharePointDocumentSharingType = source.SharePointDocumentSharingType,
            ExportMailboxRules= source.ExportMailboxRules
        };
    }
}
