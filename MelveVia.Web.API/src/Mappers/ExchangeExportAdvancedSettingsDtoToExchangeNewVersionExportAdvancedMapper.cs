/*
 * Turns an export-side advanced settings DTO from the web API into the domain's
 * ExchangeNewVersionExportAdvanced object by copying each listed property across to the one of the
 * same name. A single Map call does all the work: it builds a new target with an object
 * initializer and reads nothing but the given source, so no state is shared between calls.
 * ExchangeNewVersionExportAdvancedToSettingsDtoMapper handles the reverse direction and assigns
 * the same set of properties, so the two mappers must be edited together.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
/// Implements the shared mapping interface for this one source and target pair and holds no fields,
/// so one instance can serve any number of calls.
/// </summary>
public class ExchangeExportAdvancedSettingsDtoToExchangeNewVersionExportAdvancedMapper : IMappingService<ExchangeExportAdvancedSettingsDto, ExchangeNewVersionExportAdvanced>
{
    /// <summary>
    /// A null source throws NullReferenceException at the first property read, before any result is
    /// returned, because no check is made here.
    /// </summary>
    public ExchangeNewVersionExportAdvanced Map(ExchangeExportAdvancedSettingsDto source)
    {
        // The parameterless constructor runs first and the assignments follow in the order
        // written. Any target property left out of this list keeps its constructor default, so a
        // property added to both types but not here is silently dropped when settings come in from
        // the API.
        return new ExchangeNewVersionExportAdvanced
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
    }
}
