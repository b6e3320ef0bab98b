/*
 * Turns the stored hosted Exchange export advanced configuration into the settings DTO the API
 * returns, running the other way from
 * HostedExchangeExportAdvancedSettingsDtoToHostedExchangeExportAdvancedMapper. Exchange Web
 * Services, SharePoint, Microsoft Graph, time zone, item filter and Archive2Anywhere options are
 * each assigned to the DTO property of the same name. No property is renamed, converted or
 * defaulted.
 */
using JetBrains.Annotations;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers
{
    /// <summary>
    /// UsedImplicitly keeps JetBrains code analysis from reporting the class as unused when no code
    /// names it directly.
    /// </summary>
    [UsedImplicitly]
    public class HostedExchangeExportAdvancedToSettingsDtoMapper : IMappingService<HostedExchangeExportAdvanced, HostedExchangeExportAdvancedSettingsDto>
    {
        /// <summary>
        /// A null source throws NullReferenceException at the first property read. Null values
        /// inside it are copied as null, so code reading the DTO has to allow for unset settings.
        /// </summary>
        public HostedExchangeExportAdvancedSettingsDto Map(HostedExchangeExportAdvanced source)
        {
            // Keep this list in step with the reverse mapper. A property added to both types but
            // left out here keeps the DTO's starting value, and the caller then sees that value
            // instead of the stored one. The model's credential values (the Graph client secret,
            // the certificate password and the Archive2Anywhere API key) are placed in the DTO
            // along with every other setting.
            var result = new HostedExchangeExportAdvancedSettingsDto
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
                ExportMailboxRules = source.ExportMailboxRules,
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
            };

            // Each call builds a new DTO, so assigning new values to its properties leaves the
            // source model's properties as they were.
            return result;
        }
    }
}
