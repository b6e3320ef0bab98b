/*
 * Registers with the dependency injection container every mapper the web API uses to move data
 * between its request and response DTOs and the domain, data-access, gRPC and statistics models.
 * Each mapper is added as a singleton under the closed generic interface IMappingService<TSource,
 * TDestination>, so a consumer asks for the exact source and destination pair it needs and the
 * container hands back the one class registered for that pair. A shared registry and a non-generic
 * resolver are added first, then the domain-level mappings, then the API mappers in groups:
 * connection settings, migration items, column preferences, batch settings read from the domain,
 * batch settings written back to the domain, and statistics and item results. Nothing is mapped
 * here; the method only builds registrations, which are used when the service provider is built
 * and services are resolved.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Connections;
using MelveVia.Web.API.DTO.ConfigurationSettings;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using MelveVia.Web.API.DTO.Enums;
using MelveVia.Web.API.Mappers;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ObbeNo.Common.Mappers;
using ObbeNo.Domain;
using MigrationMode = ObbeNo.Domain.MigrationValidation.MigrationMode;

namespace MelveVia.Web.API.Infrastructure;

/// <summary>
/// Class pentru înregistrarea mapper-elor utilizate în API.
/// Obs: orice clasă de mapping construită, trebuie înregistrată în extensibilitatea RegisterApiMapping.
/// </summary>
public static class RegisterMappersExtension
{
    /// <summary>
    /// Extension on IServiceCollection, meant to be called once during startup before the provider
    /// is built; it adds registrations in place and returns the same collection so further calls
    /// can be chained. Calling it twice would add every registration a second time, and with the
    /// standard container the later duplicate is the one injected for a single-service request.
    /// </summary>
    public static IServiceCollection RegisterApiMapping(this IServiceCollection services)
    {
        // The mappers come into the build with the jobs that use them (build/not-yet-built.txt).
        // Each mapper is registered as a singleton, so one instance serves every request at once
        // and must keep no per-call state. The registry and the resolver below share that
        // lifetime, so they can hold the mappers without lifetime conflicts.
        services.AddSingleton<IMappingRegistry, MicrosoftDiMappingRegistry>();
        // The non-generic IMappingService is a different service type from the closed
        // IMappingService<TSource, TDestination> entries below, so this registration never
        // collides with them. It is a singleton like the registry, so it may depend on the
        // registry and on any of the mapper singletons without capturing a shorter-lived service.
        services.AddSingleton<IMappingService, MappingResolver>();
        
        // Domain mappings are registered before the API ones. With the standard container, when
        // the same service type is added more than once, a single-instance request gets the last
        // registration and an IEnumerable request gets all of them in order, so an API entry below
        // for a pair that this call also registers would be the one injected.
        services.RegisterDomainMapping();

        //Connections settings
        services.AddSingleton<
            IMappingService<AmazonStorageConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.AmazonStorageSettingsParams>,
            AmazonStorageConnectionSettingsToParamsMapper>();

        // Reverse direction for the same platform: the stored connection details model becomes the
        // DTO the API returns, while the entry above turns the incoming DTO into a Params object.
        // The two source types differ, so this pair is not a round trip of the same object.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsAmazonStorageModel, AmazonStorageConnectionSettingsDto>,
            AmazonStorageConnectionDetailsToDtoMapper>();

        // Lookup is by the closed interface type only. A consumer that injects
        // IMappingService<AzureStorageConnectionSettingsDto, AzureStorageSettingsParams> gets
        // AzureStorageConnectionSettingsToParamsMapper; asking for the reversed pair would not
        // match this registration.
        services.AddSingleton<
            IMappingService<AzureStorageConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.AzureStorageSettingsParams>,
            AzureStorageConnectionSettingsToParamsMapper>();

        // Like every mapper in this method, the class is built by the container, so any
        // constructor dependency it declares must itself be registered and must not be scoped,
        // because a singleton would keep it for the life of the application.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsAzureStorageModel, AzureStorageConnectionSettingsDto>,
            AzureStorageConnectionDetailsToDtoMapper>();

        services.AddSingleton<
            IMappingService<BoxConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.BoxSettingsParams>,
            BoxConnectionSettingsToParamsMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsBoxModel, BoxConnectionSettingsDto>,
            BoxConnectionDetailsToDtoMapper>();

        // The Dummy platform follows the same two-way pattern as the real platforms, one mapper
        // into Params and one from the details model back to the DTO.
        services.AddSingleton<
            IMappingService<DummyConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.DummySettingsParams>,
            DummyConnectionSettingsToParamsMapper>();

        // The implementing class is named DummyPlatformDetailsToDtoMapper rather than following
        // the ConnectionDetailsToDtoMapper pattern of its neighbours; only the interface type is
        // used for resolution, so the class name has no effect on lookup.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsDummyPlatformModel, DummyConnectionSettingsDto>,
            DummyPlatformDetailsToDtoMapper>();

        services.AddSingleton<
            IMappingService<DropboxConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.DropboxSettingsParams>,
            DropboxConnectionSettingsToParamsMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsDropboxModel, DropboxConnectionSettingsDto>,
            DropboxConnectionDetailsToDtoMapper>();

        services.AddSingleton<
            IMappingService<ExchangeConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.ExchangeSettingsParams>,
            ExchangeConnectionSettingsToParamsMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsExchangeModel, ExchangeConnectionSettingsDto>,
            ExchangeConnectionDetailsToDtoMapper>();

        services.AddSingleton<
            IMappingService<FileSystemConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.FileSystemSettingsParams>,
            FileSystemConnectionSettingsToParamsMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsFileSystemModel, FileSystemConnectionSettingsDto>,
            FileSystemConnectionDetailsToDtoMapper>();

        services.AddSingleton<
            IMappingService<GoogleCloudConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.GoogleCloudSettingsParams>,
            GoogleCloudConnectionSettingsToParamsMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsGoogleCloudStorageModel, GoogleCloudConnectionSettingsDto>,
            GoogleCloudConnectionDetailsToDtoMapper>();

        // Google Takeout, Vault and Workspace each get their own DTO and Params pair, so a
        // consumer must name the specific platform's DTO type; there is no shared Google mapper
        // for them.
        services.AddSingleton<
            IMappingService<GoogleTakeoutConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.GoogleTakeoutSettingsParams>,
            GoogleTakeoutConnectionSettingsToParamsMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsGoogleTakeoutModel, GoogleTakeoutConnectionSettingsDto>,
            GoogleTakeoutConnectionDetailsToDtoMapper>();

        services.AddSingleton<
            IMappingService<GoogleVaultConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.GoogleVaultSettingsParams>,
            GoogleVaultConnectionSettingsToParamsMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsGoogleVaultModel, GoogleVaultConnectionSettingsDto>,
            GoogleVaultConnectionDetailsToDtoMapper>();

        services.AddSingleton<
            IMappingService<GoogleWorkspaceConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.GoogleWorkspaceSettingsParams>,
            GoogleWorkspaceConnectionSettingsToParamsMapper>();

        // The details model is named ConnectionDetailsGoogleAppsModel while the DTO and mapper use
        // Workspace; the pairing is fixed by these generic arguments, not by matching names.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsGoogleAppsModel, GoogleWorkspaceConnectionSettingsDto>,
            GoogleWorkspaceConnectionDetailsToDtoMapper>();

        // Unlike its neighbours, this Params type sits directly in ObbeNo.Domain.Connections
        // and not in ParameterModels. Keep that namespace when moving or renaming it.
        services.AddSingleton<
            IMappingService<HostedMicrosoftExchangeSettingsDto, ObbeNo.Domain.Connections.HostedMicrosoftExchangeSettingsParams>,
            HostedMicrosoftExchangeConnectionSettingsToParamsMapper>();

        // The hosted Exchange DTO is HostedMicrosoftExchangeSettingsDto, without the
        // ConnectionSettings wording of the other connection DTOs; consumers must use this exact
        // type to resolve the mapper.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsHostedExchangeModel, HostedMicrosoftExchangeSettingsDto>,
            HostedMicrosoftExchangeConnectionDetailsToDtoMapper>();

        services.AddSingleton<
            IMappingService<ImapConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.ImapSettingsParams>,
            ImapConnectionSettingsToParamsMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsImapModel, ImapConnectionSettingsDto>,
            ImapConnectionDetailsToDtoMapper>();

        services.AddSingleton<
            IMappingService<MailArchiveConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.MailArchiveSettingsParams>,
            MailArchiveConnectionSettingsToParamsMapper>();

        // Mail archive connections follow the same DTO-to-Params and details-to-DTO pair as the
        // other platforms.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsMailArchiveModel, MailArchiveConnectionSettingsDto>,
            MailArchiveConnectionDetailsToDtoMapper>();

        services.AddSingleton<
            IMappingService<Microsoft365ConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.Microsoft365SettingsParams>,
            Microsoft365ConnectionSettingsToParamsMapper>();

        // ConnectionDetailsOfficeModel is the source for two services, this one and the
        // online-archive one below. Because the destination DTOs differ, they are distinct closed
        // types and both can be resolved; neither replaces the other.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsOfficeModel, Microsoft365ConnectionSettingsDto>,
            Microsoft365ConnectionDetailsToDtoMapper>();

        services.AddSingleton<
            IMappingService<Microsoft365OnlineArchiveSettingsDto, ObbeNo.Domain.Connections.ParameterModels.Microsoft365OnlineArchiveSettingsParams>,
            Microsoft365OnlineArchiveConnectionSettingsToParamsMapper>();

        // Same source model as the Microsoft 365 entry above, mapped to the online-archive DTO, so
        // which mapper runs depends only on the destination type the consumer requests.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsOfficeModel, Microsoft365OnlineArchiveSettingsDto>,
            Microsoft365OnlineArchiveConnectionDetailsToDtoMapper>();

        services.AddSingleton<
            IMappingService<PstArchiveConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.PstArchiveSettingsParams>,
            PstArchiveConnectionSettingsToParamsMapper>();

        // PST archive connections follow the same two-way pair pattern.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsPstArchiveModel, PstArchiveConnectionSettingsDto>,
            PstArchiveConnectionDetailsToDtoMapper>();

        services.AddSingleton<
            IMappingService<SharepointConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.SharepointSettingsParams>,
            SharepointConnectionSettingsToParamsMapper>();

        // The details model spells SharePoint with a capital P while the DTO and mapper use
        // Sharepoint; the generic arguments must use each type's exact spelling to compile.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsSharePointModel, SharepointConnectionSettingsDto>,
            SharepointConnectionDetailsToDtoMapper>();

        services.AddSingleton<
            IMappingService<ZimbraConnectionSettingsDto, ObbeNo.Domain.Connections.ParameterModels.ZimbraSettingsParams>,
            ZimbraConnectionSettingsToParamsMapper>();

        // The details model type is ConnectionDetailsZimbaModel, while the DTO is
        // ZimbraConnectionSettingsDto; the pair is bound by these exact names.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsZimbaModel, ZimbraConnectionSettingsDto>,
            ZimbraConnectionDetailsToDtoMapper>();

        // The file-level alias makes the bare name MigrationMode mean
        // ObbeNo.Domain.MigrationValidation.MigrationMode, so the API enum has to be written as
        // DTO.Enums.MigrationMode to tell the two apart. This maps the API's enum value into the
        // domain enum.
        services.AddSingleton<
            IMappingService<DTO.Enums.MigrationMode, MigrationMode>,
            ApiMigrationModeToDomainMigrationModeMapper>();


        // A data-access MigrationItem can become either a MigrationItemDto here or a
        // PreviewUserDto in the next entry; both are distinct services keyed by destination type.
        services.AddSingleton<
            IMappingService<ObbeNo.DataAccess.Models.MigrationItem, MigrationItemDto>,
            MigrationItemToMigrationItemDtoMapper>();

        // Same source entity as the previous registration, resolved separately because the
        // destination differs.
        services.AddSingleton<
            IMappingService<ObbeNo.DataAccess.Models.MigrationItem, PreviewUserDto>,
            MigrationItemToPreviewUserDtoMapper>();
        
        //Mapper-ul pentru preferințe de vizualizare coloane utilizator.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationManagment.ConnectionBatchColumnPreferences.ConnectionBatchUserColumnPreferencesModel, DTO.Response.GetColumnsVisibilityPreferenceResponse>,
            ConnectionBatchUserColumnPreferencesToResponseMapper>();
        
        //Mapper-ul pentru modificarea preferințelor de vizualizare coloane utilizator.
        services.AddSingleton<
            IMappingService<DTO.Request.UpdateColumnVisibilityPreferenceRequest, ObbeNo.Domain.ConfigurationManagment.ConnectionBatchColumnPreferences.ConnectionBatchUserColumnPreferencesModel>,
            UpdateColumnVisibilityPreferenceRequestToModelMapper>();

        //Mapperul pentru setări batch.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.BatchGeneralMigration, GeneralSettingsDto>,
            BatchGeneralMigrationToBatchConfigGeneralSettingsDtoMappper>();

        // This group maps stored batch configuration models out to the DTOs the API returns; the
        // group that starts with the general settings DTO further down maps the same pairs in the
        // opposite direction.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.GeneralMigrationAdvanced, GeneralAdvancedSettingsDto>,
            GeneralMigrationAdvancedToBatchConfigGeneralAdvancedSettingsDtoMapper>();

        // Some settings models sit directly in ObbeNo.Domain.ConfigurationModels and others in its
        // Domain sub-namespace, as here versus the entry above; each generic argument must name
        // the exact namespace.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.AmazonStorageExportAdvanced, AmazonStorageExportAdvancedSettingsDto>,
            AmazonStorageExportAdvancedToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.FileSystemExportAdvanced, FileSystemExportAdvancedSettingsDto>,
            FileSystemExportAdvancedToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.DropBoxExportAdvancedSettings, DropBoxExportAdvancedSettingsDto>,
            DropBoxExportAdvancedSettingsToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.BoxExportAdvancedSettings, BoxExportAdvancedSettingsDto>,
            BoxExportAdvancedSettingsToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.AzureStorageExportAdvanced, AzureStorageExportAdvancedSettingsDto>,
            AzureStorageExportAdvancedToSettingsDtoMapper>();

        // Import-side settings, such as this Azure one, are separate types from the export-side
        // settings and need their own mapper pair.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.AzureStorageImportAdvanced, AzureStorageImportAdvancedSettingsDto>,
            AzureStorageImportAdvancedToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.AmazonStorageImportAdvanced, AmazonStorageImportAdvancedSettingsDto>,
            AmazonStorageImportAdvancedToSettingsDtoMapper>();

        // Google Apps export settings map to GoogleAppsExportAdvancedSettingsDto; the read
        // direction for each platform's export and import settings is registered separately.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsExportAdvanced, GoogleAppsExportAdvancedSettingsDto>,
            GoogleAppsExportAdvancedToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.GoogleTakeoutExportAdvancedSettings, GoogleTakeoutExportAdvancedSettingsDto>,
            GoogleTakeoutExportAdvancedSettingsToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.GoogleCloudStorageExportAdvanced, GoogleCloudStorageExportAdvancedSettingsDto>,
            GoogleCloudStorageExportAdvancedToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced, GoogleVaultExportAdvancedSettingsDto>,
            GoogleVaultSettingsExportAdvancedToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.SharePointExportAdvanced, SharePointExportAdvancedSettingsDto>,
            SharePointExportAdvancedToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.DummyPlatformAdvanced, DummyPlatformAdvancedSettingsDto>,
            DummyPlatformAdvancedToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.ImapExportAdvanced, ImapExportAdvancedSettingsDto>,
            ImapExportAdvancedToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.MailArchiveExportAdvancedSettings, MailArchiveExportAdvancedSettingsDto>,
            MailArchiveExportAdvancedSettingsToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.OfficeExportAdvanced, OfficeExportAdvancedSettingsDto>,
            OfficeExportAdvancedToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.OfficeImportAdvanced, OfficeImportAdvancedSettingsDto>,
            OfficeImportAdvancedToSettingsDtoMapper>();

        // The domain model carries NewVersion in its name while the DTO does not; the binding
        // between them exists only through these generic arguments.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.ExchangeNewVersionImportAdvanced, ExchangeImportAdvancedSettingsDto>,
            ExchangeNewVersionImportAdvancedToSettingsDtoMapper>();

        // GoogleVaultImportAdvanced lives in ConfigurationModels, while the Google Vault export
        // model lives in ConfigurationModels.Domain, so the two Vault mappers use different
        // namespaces.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.GoogleVaultImportAdvanced, GoogleVaultImportAdvancedSettingsDto>,
            GoogleVaultImportAdvancedToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced, GoogleAppsImportAdvancedSettingsDto>,
            GoogleAppsImportAdvancedToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.GoogleCloudStorageImportAdvanced, GoogleCloudStorageImportAdvancedSettingsDto>,
            GoogleCloudStorageImportAdvancedToSettingsDtoMapper>();

        // The Zimbra DTO is named ZimbraSettingsExportAdvancedDto, with the Dto suffix at the end
        // rather than SettingsDto like its neighbours.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.ZimbraSettingsExportAdvanced, ZimbraSettingsExportAdvancedDto>,
            ZimbraSettingsExportAdvancedToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.PstExportAdvancedSettings, PstExportAdvancedSettingsDto>,
            PstExportAdvancedSettingsToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.HostedExchangeExportAdvanced, HostedExchangeExportAdvancedSettingsDto>,
            HostedExchangeExportAdvancedToSettingsDtoMapper>();

        services.AddSingleton<
            IMappingService<ObbeNo.Domain.ConfigurationModels.Domain.ExchangeNewVersionExportAdvanced, ExchangeExportAdvancedSettingsDto>,
            ExchangeNewVersionExportAdvancedToSettingsDtoMapper>();

        // Write direction: API DTOs back into domain settings models. Checked pair by pair, each
        // of the 27 domain settings types mapped to a DTO in the previous group has its reversed
        // pair in this group, so a batch's settings can be read out and saved back through the
        // same set of types.
        services.AddSingleton<
            IMappingService<GeneralSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.BatchGeneralMigration>,
            GeneralSettingsDtoToBatchGeneralMigrationMapper>();

        services.AddSingleton<
            IMappingService<GeneralAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.GeneralMigrationAdvanced>,
            GeneralAdvancedSettingsDtoToGeneralMigrationAdvancedMapper>();

        services.AddSingleton<
            IMappingService<AmazonStorageExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.AmazonStorageExportAdvanced>,
            AmazonStorageExportAdvancedSettingsDtoToAmazonStorageExportAdvancedMapper>();

        services.AddSingleton<
            IMappingService<AmazonStorageImportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.AmazonStorageImportAdvanced>,
            AmazonStorageImportAdvancedSettingsDtoToAmazonStorageImportAdvancedMapper>();

        services.AddSingleton<
            IMappingService<AzureStorageExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.AzureStorageExportAdvanced>,
            AzureStorageExportAdvancedSettingsDtoToAzureStorageExportAdvancedMapper>();

        services.AddSingleton<
            IMappingService<AzureStorageImportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.AzureStorageImportAdvanced>,
            AzureStorageImportAdvancedSettingsDtoToAzureStorageImportAdvancedMapper>();

        // The write direction for Box export settings mirrors the read mapper registered above
        // with its type arguments swapped.
        services.AddSingleton<
            IMappingService<BoxExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.BoxExportAdvancedSettings>,
            BoxExportAdvancedSettingsDtoToBoxExportAdvancedSettingsMapper>();

        services.AddSingleton<
            IMappingService<DropBoxExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.DropBoxExportAdvancedSettings>,
            DropBoxExportAdvancedSettingsDtoToDropBoxExportAdvancedSettingsMapper>();

        services.AddSingleton<
            IMappingService<DummyPlatformAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.DummyPlatformAdvanced>,
            DummyPlatformAdvancedSettingsDtoToDummyPlatformAdvancedMapper>();

        // The Exchange export DTO is written back into ExchangeNewVersionExportAdvanced, matching
        // the read mapper above in reverse.
        services.AddSingleton<
            IMappingService<ExchangeExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.ExchangeNewVersionExportAdvanced>,
            ExchangeExportAdvancedSettingsDtoToExchangeNewVersionExportAdvancedMapper>();

        services.AddSingleton<
            IMappingService<ExchangeImportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.ExchangeNewVersionImportAdvanced>,
            ExchangeImportAdvancedSettingsDtoToExchangeNewVersionImportAdvancedMapper>();

        services.AddSingleton<
            IMappingService<FileSystemExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.FileSystemExportAdvanced>,
            FileSystemExportAdvancedSettingsDtoToFileSystemExportAdvancedMapper>();

        services.AddSingleton<
            IMappingService<GoogleAppsExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsExportAdvanced>,
            GoogleAppsExportAdvancedSettingsDtoToGoogleAppsExportAdvancedMapper>();

        services.AddSingleton<
            IMappingService<GoogleAppsImportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced>,
            GoogleAppsImportAdvancedSettingsDtoToGoogleAppsImportAdvancedMapper>();

        services.AddSingleton<
            IMappingService<GoogleCloudStorageExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.GoogleCloudStorageExportAdvanced>,
            GoogleCloudStorageExportAdvancedSettingsDtoToGoogleCloudStorageExportAdvancedMapper>();

        services.AddSingleton<
            IMappingService<GoogleCloudStorageImportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.GoogleCloudStorageImportAdvanced>,
            GoogleCloudStorageImportAdvancedSettingsDtoToGoogleCloudStorageImportAdvancedMapper>();

        // Google Takeout export settings are written back into GoogleTakeoutExportAdvancedSettings
        // in ConfigurationModels, not its Domain sub-namespace.
        services.AddSingleton<
            IMappingService<GoogleTakeoutExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.GoogleTakeoutExportAdvancedSettings>,
            GoogleTakeoutExportAdvancedSettingsDtoToGoogleTakeoutExportAdvancedSettingsMapper>();

        services.AddSingleton<
            IMappingService<GoogleVaultExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced>,
            GoogleVaultExportAdvancedSettingsDtoToGoogleVaultSettingsExportAdvancedMapper>();

        services.AddSingleton<
            IMappingService<GoogleVaultImportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.GoogleVaultImportAdvanced>,
            GoogleVaultImportAdvancedSettingsDtoToGoogleVaultImportAdvancedMapper>();

        services.AddSingleton<
            IMappingService<HostedExchangeExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.HostedExchangeExportAdvanced>,
            HostedExchangeExportAdvancedSettingsDtoToHostedExchangeExportAdvancedMapper>();

        services.AddSingleton<
            IMappingService<ImapExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.ImapExportAdvanced>,
            ImapExportAdvancedSettingsDtoToImapExportAdvancedMapper>();

        // Mail archive export settings map back into MailArchiveExportAdvancedSettings, the
        // reverse of the read mapper above.
        services.AddSingleton<
            IMappingService<MailArchiveExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.MailArchiveExportAdvancedSettings>,
            MailArchiveExportAdvancedSettingsDtoToMailArchiveExportAdvancedSettingsMapper>();

        services.AddSingleton<
            IMappingService<OfficeExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.OfficeExportAdvanced>,
            OfficeExportAdvancedSettingsDtoToOfficeExportAdvancedMapper>();

        services.AddSingleton<
            IMappingService<OfficeImportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.OfficeImportAdvanced>,
            OfficeImportAdvancedSettingsDtoToOfficeImportAdvancedMapper>();

        // PST export settings map back into PstExportAdvancedSettings in the Domain sub-namespace.
        services.AddSingleton<
            IMappingService<PstExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.PstExportAdvancedSettings>,
            PstExportAdvancedSettingsDtoToPstExportAdvancedSettingsMapper>();

        services.AddSingleton<
            IMappingService<SharePointExportAdvancedSettingsDto, ObbeNo.Domain.ConfigurationModels.Domain.SharePointExportAdvanced>,
            SharePointExportAdvancedSettingsDtoToSharePointExportAdvancedMapper>();



        // Last settings write mapper; Zimbra export settings go back into
        // ZimbraSettingsExportAdvanced.
        services.AddSingleton<
            IMappingService<ZimbraSettingsExportAdvancedDto, ObbeNo.Domain.ConfigurationModels.Domain.ZimbraSettingsExportAdvanced>,
            ZimbraSettingsExportAdvancedDtoToZimbraSettingsExportAdvancedMapper>();

        // TotalMigrationStatisticsDto has two sources, the live TotalStatistics object here and
        // the archived entry in the next registration, so consumers choose live or archived data
        // by the source type they request.
        services.AddSingleton<
            IMappingService<MelveVia.Migrate.Migration.Core.TotalStats.TotalStatistics, TotalMigrationStatisticsDto>,
            TotalStatisticsToDtoMapper>();

        // Archived totals map to the same DTO as live totals, so callers receive one response
        // shape whichever source the data comes from.
        services.AddSingleton<
            IMappingService<ObbeNo.DataAccess.Models.TotalStatisticArchiveEntry, TotalMigrationStatisticsDto>,
            TotalStatisticsArchiveEntryToDtoMapper>();

        // Parallel statistics are only mapped from their archive entry in this method.
        services.AddSingleton<
            IMappingService<ObbeNo.DataAccess.Models.ParallelStatsArchiveEntry, ParallelMigrationItemStatisticsDto>,
            ParallelStatsArchiveEntryToDtoMapper>();

        // Per-user archived statistics become MigrationItemStatisticsDto.
        services.AddSingleton<
            IMappingService<ObbeNo.DataAccess.Models.UserStatisticArchiveEntry, MigrationItemStatisticsDto>,
            UserStatisticsArchiveToDtoMapper>();

        //binuim obiectul ItemResultsModel
        services.AddSingleton<
            IMappingService<MelveVia.Grpc.Common.Models.ItemResultModel, MigrationItemResultsDto>,
            ItemResultModelToMigrationItemResultsDtoMapper>();

        //binuim obiectul ItemResultsEntry
        services.AddSingleton<
            IMappingService<ObbeNo.DataAccess.Models.ItemResultEntry, MigrationItemResultsDto>,
            ItemResultEntryToMigrationItemResultsDtoMapper>();
        
        //binuim obiectul ItemResultsArchive
        services.AddSingleton<
            IMappingService<ObbeNo.DataAccess.Models.ItemResultArchiveEntry, MigrationItemResultsDto>,
            ItemResultArchiveEntryToMigrationItemResultsDtoMapper>();

        // MultipleSourceItemStatistics has two sources, a stored UserStatisticEntry here and the
        // in-memory MultipleSourceAccountUserStatistics in the next entry; both are separate
        // services keyed by source type.
        services.AddSingleton<
            IMappingService<ObbeNo.DataAccess.Models.UserStatisticEntry, MultipleSourceItemStatistics>,
            UserStatisticEntryToMultipleSourceItemStatisticsMapper>();

        // Source type comes from the migration core namespace rather than data access, so this
        // path maps statistics that are not read from the database entities.
        services.AddSingleton<
            IMappingService<MelveVia.Migrate.Migration.Core.MultipleSourceAccountUserStatistics, MultipleSourceItemStatistics>,
            MultipleSourceAccountUserStatisticsToMultipleSourceItemStatisticsMapper>();

        // Portal-wide statistics are mapped from the domain PortalStatistics model to
        // PortalStatisticsDto.
        services.AddSingleton<
            IMappingService<ObbeNo.Domain.PortalStatistics.PortalStatistics, PortalStatisticsDto>,
            PortalStatisticsToPortalStatisticsDtoMapper>();

        // Returning the same collection lets the startup code chain further registrations onto
        // this call.
        return services;
    }
}
