/*
 * Turns the hosted Exchange export advanced settings sent through the API into the domain
 * configuration model, running the other way from HostedExchangeExportAdvancedToSettingsDtoMapper.
 * It covers Exchange Web Services, SharePoint, Microsoft Graph, time zone, item filter and
 * Archive2Anywhere options. Each one is assigned from the DTO property of the same name, and the
 * mapper adds no check, default or conversion of its own.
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
    public class HostedExchangeExportAdvancedSettingsDtoToHostedExchangeExportAdvancedMapper : IMappingService<HostedExchangeExportAdvancedSettingsDto, HostedExchangeExportAdvanced>
    {
        /// <summary>
        /// A null source throws NullReferenceException on the first property read, and null
        /// property values inside it pass through as null.
        /// </summary>
        public HostedExchangeExportAdvanced Map(HostedExchangeExportAdvancedSettingsDto source)
        {
            // This list and the reverse mapper's list must hold the same properties. A property
            // left out here keeps whatever value a new HostedExchangeExportAdvanced starts with,
            // so a setting sent through the API would be dropped with no error. The Graph client
            // secret, certificate password and Archive2Anywhere API key are carried over as given.
            // ExportMailboxRules sits earlier here than in the reverse mapper, which changes only
            // the order in which the setters run.
            var result = new HostedExchangeExportAdvanced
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
                ExportMailboxRules = source.ExportMailboxRules,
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
            };

            // Each call builds a new model object, and the DTO is only read.
            return result;
        }
    }
}
