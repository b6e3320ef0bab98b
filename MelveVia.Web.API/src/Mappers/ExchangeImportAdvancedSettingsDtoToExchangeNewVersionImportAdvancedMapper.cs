/*
 * Converts the advanced settings DTO from the API's Destination DTO namespace into the domain's
 * ExchangeNewVersionImportAdvanced object. Map creates a fresh target and fills it by name from
 * the source, one assignment per setting, from retry and timeout values through SharePoint, Graph
 * and storage account fields. No value is checked, converted or defaulted here, so any range or
 * null rules must be enforced before the DTO arrives or after the domain object is built.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
/// Stateless implementation of the shared mapping interface for this DTO and domain pair, so each
/// call depends only on its argument.
/// </summary>
public class ExchangeImportAdvancedSettingsDtoToExchangeNewVersionImportAdvancedMapper : IMappingService<ExchangeImportAdvancedSettingsDto, ExchangeNewVersionImportAdvanced>
{
    /// <summary>
    /// Passing null fails with NullReferenceException on the first source property read. Secrets
    /// such as AccountKey, MicrosoftGraphClientSecret and MicrosoftGraphPfxCertificatePassword are
    /// assigned straight through like every other field.
    /// </summary>
    public ExchangeNewVersionImportAdvanced Map(ExchangeImportAdvancedSettingsDto source)
    {
        // After the target's parameterless constructor runs, each listed property is overwritten
        // with the source value, even when that value is null or zero. Properties the target has
        // but this list omits keep their constructor defaults, so a new setting needs a line here
        // to reach the domain object.
        return new ExchangeNewVersionImportAdvanced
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
    }
}
