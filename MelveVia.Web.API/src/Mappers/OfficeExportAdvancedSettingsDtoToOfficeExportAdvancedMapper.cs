/*
 * Turns the incoming settings DTO into the OfficeExportAdvanced domain settings object and
 * replaces each null DTO value with a fixed fallback, so the domain object gets concrete values.
 * Map is the only entry point. It reads the source one property at a time and builds a new object
 * on every call, and nothing is cached or shared between calls. Strings fall back to empty,
 * numbers to 0, booleans to false and enums to their zero value. ExchangeWsExcludedItemTypes,
 * ExchangeWsIncludedItemTypes and ExtendedMapiProperties are copied with no fallback.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
/// OfficeExportAdvancedToSettingsDtoMapper below maps in the other direction. A round trip through
/// both is not exact: a null string on the domain side comes back as an empty string, because only
/// this direction applies fallbacks.
/// </summary>
public class OfficeExportAdvancedSettingsDtoToOfficeExportAdvancedMapper : IMappingService<OfficeExportAdvancedSettingsDto, OfficeExportAdvanced>
{
    /// <summary>
    /// Nothing is injected and the class has no fields, so one instance can serve any number of Map
    /// calls, including concurrent ones.
    /// </summary>
    public OfficeExportAdvancedSettingsDtoToOfficeExportAdvancedMapper()
    {
    }

    /// <summary>
    /// A null source throws NullReferenceException at the first property read, because nothing
    /// guards it. After mapping, a setting the caller left out cannot be told apart from one sent
    /// as 0, false or "". For example, a DTO with RetryCount null and DirectEwsUrl null gives
    /// RetryCount 0 and DirectEwsUrl "", the same result as sending 0 and "".
    /// </summary>
    public OfficeExportAdvanced Map(OfficeExportAdvancedSettingsDto source)
    {
        // default(bool) is false, and default of any enum is the value 0, whether or not the enum
        // declares a member for 0. The three properties assigned without ?? pass through whatever
        // the DTO holds, null included if their type allows it, so code that reads them from the
        // domain object must not assume a value.
        return new OfficeExportAdvanced()
        {
            DirectEwsUrl = source.DirectEwsUrl ?? string.Empty,
            AuthenticationMethod = source.AuthenticationMethod ?? default(ExchangeWSAuthenticationMethod),
            UseLoggedInCredentials = source.UseLoggedInCredentials ?? default(bool),
            CredentialMethod = source.CredentialMethod ?? default(ExchangeCredentialMethod),
            RetryCount = source.RetryCount ?? 0,
            Timeout = source.Timeout ?? 0,
            ExchangeWsMaxWaitTime = source.ExchangeWsMaxWaitTime ?? 0,
            AnchorMailbox = source.AnchorMailbox ?? default(bool),
            SharePointAdminUrl = source.SharePointAdminUrl ?? string.Empty,
            AzureEnvironment = source.AzureEnvironment ?? default(AzureEnvironment),
            SharePointRetryCount = source.SharePointRetryCount ?? 0,
            SharePointTimeout = source.SharePointTimeout ?? 0,
            SharePointHybrid = source.SharePointHybrid ?? default(bool),
            SharePointTeamSiteUrl = source.SharePointTeamSiteUrl ?? string.Empty,
            SharePointMySitesUrl = source.SharePointMySitesUrl ?? string.Empty,
            ExportMailboxRules = source.ExportMailboxRules ?? default(bool),
            ExchangeWsIncludePublicFoldersList = source.ExchangeWsIncludePublicFoldersList ?? default(bool),
            ExchangeWsPublicFolderUserName = source.ExchangeWsPublicFolderUserName ?? string.Empty,
            MicrosoftGraphClientId = source.MicrosoftGraphClientId ?? string.Empty,
            MicrosoftGraphClientSecret = source.MicrosoftGraphClientSecret ?? string.Empty,
            Office365GroupEmail = source.Office365GroupEmail ?? string.Empty,
            MicrosoftGraphTimeout = source.MicrosoftGraphTimeout ?? 0,
            MicrosoftGraphRetryCount = source.MicrosoftGraphRetryCount ?? 0,
            MicrosoftGraphPfxCertificatePath = source.MicrosoftGraphPfxCertificatePath ?? string.Empty,
            MicrosoftGraphPfxCertificatePassword = source.MicrosoftGraphPfxCertificatePassword ?? string.Empty,
            ExportTimeZone = source.ExportTimeZone ?? string.Empty,
            SelectedExchangeVersion = source.SelectedExchangeVersion ?? default(ExchangeVersion),
            AutoDiscoveryUrl = source.AutoDiscoveryUrl ?? string.Empty,
            ExportChannelMessageType = source.ExportChannelMessageType ?? default(ExportChatMessage),
            ExportTeamsPlanner = source.ExportTeamsPlanner ?? default(bool),
            TeamsApiLicensingModel = source.TeamsApiLicensingModel ?? default(TeamsApiLicensingModelType),
            MicrosoftGraphPageSize = source.MicrosoftGraphPageSize ?? 0,
            AccountName = source.AccountName ?? string.Empty,
            AccountKey = source.AccountKey ?? string.Empty,
            SharePointOnlineMigrationApi = source.SharePointOnlineMigrationApi ?? default(bool),
            MigrationApiStorageRetryBackoffSeconds = source.MigrationApiStorageRetryBackoffSeconds ?? 0,
            MigrationApiStorageRetryCount = source.MigrationApiStorageRetryCount ?? 0,
            SharePointDefaultDocumentLibraryName = source.SharePointDefaultDocumentLibraryName ?? string.Empty,
            TeamsDirectMigration = source.TeamsDirectMigration ?? default(bool),
            ExportTeamChannelTabs = source.ExportTeamChannelTabs ?? default(bool),
            FinalizeTeamsDirectMigration = source.FinalizeTeamsDirectMigration ?? default(bool),
            ExchangeWsPrimaryContactType = source.ExchangeWsPrimaryContactType ?? default(PrimaryContactType),
            ExcludeGroupGALContactAliases = source.ExcludeGroupGALContactAliases ?? default(bool),
            ExchangeWsExcludedItemTypes = source.ExchangeWsExcludedItemTypes,
            ExchangeWsIncludedItemTypes = source.ExchangeWsIncludedItemTypes,
            ExchangeWsLogExcludedItems = source.ExchangeWsLogExcludedItems ?? default(bool),
            ExchangeWsMigrateSmimeUnmodified = source.ExchangeWsMigrateSmimeUnmodified ?? default(bool),
            ExchangeWsIncludeRecoverableMailItems = source.ExchangeWsIncludeRecoverableMailItems ?? default(RecoverableItemsMigration),
            ExchangeWsRecoverableMailItemsLabel = source.ExchangeWsRecoverableMailItemsLabel ?? string.Empty,
            ExtendedMapiProperties = source.ExtendedMapiProperties,
            ExchangeWsDelegates = source.ExchangeWsDelegates ?? default(bool),
            ExchangeWsSignatures = source.ExchangeWsSignatures ?? default(bool),
            ExchangeWsOutOfOffice = source.ExchangeWsOutOfOffice ?? default(bool),
            ExchangeWsMigrateNonOrganizerAttendeeStatus = source.ExchangeWsMigrateNonOrganizerAttendeeStatus ?? default(bool),
            ExchangeWsArchive2AnywhereType = source.ExchangeWsArchive2AnywhereType ?? default(StubArchiveType),
            ExchangeWsArchive2AnywhereUri = source.ExchangeWsArchive2AnywhereUri ?? string.Empty,
            ExchangeWsArchive2AnywhereApiKey = source.ExchangeWsArchive2AnywhereApiKey ?? string.Empty,
            ExchangeWsArchive2AnywhereRetry = source.ExchangeWsArchive2AnywhereRetry ?? 0,
            ExchangeWsArchive2AnywhereTimeout = source.ExchangeWsArchive2AnywhereTimeout ?? 0,
            SharePointDocumentSharingType = source.SharePointDocumentSharingType ?? default(DocumentEmailSharingType)
        };
    }
}
