/*
 * Builds an export-side advanced settings DTO from the domain's ExchangeNewVersionExportAdvanced
 * object, the reverse of
 * ExchangeExportAdvancedSettingsDtoToExchangeNewVersionExportAdvancedMapper. Map reads each listed
 * property of the domain object and writes it to the same-named property of a fresh DTO, with no
 * conversion or validation. Because both mappers assign the same set of properties, a value that
 * goes from domain to DTO and back lands in the same property it came from.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
/// Carries no fields, so results depend only on the source passed to Map.
/// </summary>
public class ExchangeNewVersionExportAdvancedToSettingsDtoMapper : IMappingService<ExchangeNewVersionExportAdvanced, ExchangeExportAdvancedSettingsDto>
{
    /// <summary>
    /// A null source throws NullReferenceException while the initializer reads its first property.
    /// Values equal to their type's default, such as zero or null, are copied as they are rather
    /// than skipped.
    /// </summary>
    public ExchangeExportAdvancedSettingsDto Map(ExchangeNewVersionExportAdvanced source)
    {
        // The list order differs from the reverse mapper: ExportMailboxRules comes last here but
        // follows SharePointMySitesUrl there, so compare the two mappers by property name rather
        // than by position. A DTO property missing from this list keeps its constructor default.
        return new ExchangeExportAdvancedSettingsDto()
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
            ExportMailboxRules = source.ExportMailboxRules
        };
    }
}
