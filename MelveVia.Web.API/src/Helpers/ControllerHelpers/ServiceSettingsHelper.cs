/*
 * Reads and writes primary and secondary service settings through the settings manager and pairs
 * each stored value with a default fetched synchronously over gRPC from the primary migration
 * service. Every read returns a DTO in which each setting carries both its effective value and its
 * default, and when nothing is stored the defaults themselves become the effective values.
 * Secondary defaults for a single machine are asked for first and, if unavailable, are built from
 * the primary defaults. If the primary defaults cannot be fetched, an InvalidOperationException is
 * thrown. Writes go straight to the manager without contacting the gRPC service.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Migrate.Common;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.Extensions.Logging;
using ObbeNo.Domain.Settings;

namespace MelveVia.Web.API.Helpers.ControllerHelpers;

public class ServiceSettingsHelper : IServiceSettingsHelper
{
    private readonly ILogger<ServiceSettingsHelper> _logger;
    private readonly IServiceSettingsManager _serviceSettingsManager;
    private readonly IPrimaryMigrationServiceClient _grpcPrimaryMigrationServiceClient;

    public ServiceSettingsHelper(ILogger<ServiceSettingsHelper> logger,
        IServiceSettingsManager serviceSettingsManager,
        IGrpcClientsFactory grpcClientsFactory)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _serviceSettingsManager = serviceSettingsManager ?? throw new ArgumentNullException(nameof(serviceSettingsManager));
        if (grpcClientsFactory == null)
        {
            throw new ArgumentNullException(nameof(grpcClientsFactory));
        }
        // The client is built once here and shared by every default lookup in this class.
        _grpcPrimaryMigrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient(false)!;
    }

    public SecondaryServiceSettingsDto GetDefaultSecondaryServiceSettings()
    {
        // A null result is allowed; the DTO builder then uses the defaults as the effective
        // values.
        ServiceSettings<SecondaryServiceSettings>? defaultServiceSettings = _serviceSettingsManager.GetSecondaryDefaultSettings();

        // Primary defaults are needed even here because the secondary defaults are derived from
        // them; a failed or null gRPC result throws, so this method fails instead of returning
        // partial data.
        PrimaryServiceSettingsDefaults defaults = GetPrimaryServiceSettingsDefaults();

        // Example: with nothing stored and a primary default of 4 for
        // MaxMigrationProcessesPerService, the DTO reports Value 4 and DefaultValue 4.
        return BuildSecondaryServiceSettingsDto(
            defaultServiceSettings?.Settings,
            BuildSecondaryDefaultsFromPrimaryDefaults(defaults));
    }

    public PrimaryServiceSettingsDto GetPrimaryServiceSettings()
    {
        ServiceSettings<PrimaryServiceSettings>? primaryServiceSettings = _serviceSettingsManager.GetPrimarySettings();

        PrimaryServiceSettingsDefaults defaults = GetPrimaryServiceSettingsDefaults();

        return BuildPrimaryServiceSettingsDto(primaryServiceSettings?.Settings, defaults);
    }

    public SecondaryServiceSettingsDto GetSecondaryServiceSettings(string machineName)
    {
        // An empty machine name is rejected before any manager or gRPC call is made.
        ThrowIf.Argument.IsEmpty(machineName, nameof(machineName));

        ServiceSettings<SecondaryServiceSettings>? settings = _serviceSettingsManager.GetSecondarySettings(machineName);

        // The per-machine defaults are tried first. If that call fails or yields null, the primary
        // defaults are used instead, and that call can still throw InvalidOperationException.
        SecondaryServiceSettingsDefaults defaults = GetSecondaryServiceSettingsDefaults(machineName)
            ?? BuildSecondaryDefaultsFromPrimaryDefaults(GetPrimaryServiceSettingsDefaults());

        // A missing entry is not an error: it is only traced, and the result is built from the
        // defaults.
        if (settings == null)
        {
            _logger.LogTrace("Secondary service \"{MachineName}\" settings not found. Returning defaults.", machineName);
        }

        return BuildSecondaryServiceSettingsDto(settings?.Settings, defaults);
    }

    public void UpdateDefaultSecondaryServiceSettings(DefaultSecondaryServiceSettingsRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        _logger.LogDebug("Updating default settings for secondary service");

        // Only the two secondary fields are written, and they become the stored default secondary
        // settings.
        _serviceSettingsManager.InsertOrUpdateSecondaryDefaultSettings(new SecondaryServiceSettings
        {
            MaxMigrationProcessesPerService = request.MaxMigrationProcessesPerService,
            ValidateSslCerts = request.ValidateSslCerts
        });
    }

    public void UpdatePrimaryServiceSettings(PrimaryServiceSettingsRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        _logger.LogDebug("Updating primary service global settings");

        // All seven primary fields are taken from the request and written as one complete settings
        // object.
        _serviceSettingsManager.InsertOrUpdatePrimarySettings(new PrimaryServiceSettings
        {
            MaxMigrationProcessesPerService = request.MaxMigrationProcessesPerService,
            ValidateSslCerts = request.ValidateSslCerts,
            AllocateMigrationItemsBusyFirst = request.AllocateMigrationItemsBusyFirst,
            AutoUpgradeOutdatedSecondaryServices = request.AutoUpgradeOutdatedSecondaryServices,
            MaxConcurrentBatches = request.MaxConcurrentBatches,
            RedisLocation = request.RedisLocation,
            RunSecondaryService = request.RunSecondaryService,
        });
    }

    public void UpdateSecondaryServiceSettings(IndividualSecondaryServiceSettingsRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        _logger.LogDebug("Updating individual settings for secondary service \"{MachineName}\"", request.MachineName);

        // Settings are keyed by request.MachineName, which is not checked for emptiness here,
        // unlike in GetSecondaryServiceSettings.
        _serviceSettingsManager.InsertOrUpdateSecondarySettings(
            request.MachineName,
            new SecondaryServiceSettings
            {
                MaxMigrationProcessesPerService = request.MaxMigrationProcessesPerService,
                ValidateSslCerts = request.ValidateSslCerts,
            });
    }

    public void ResetIndividualSecondaryServiceSettings()
    {
        _logger.LogDebug("Resetting all individual secondary service settings to defaults");
        // Once the individual entries are gone, a machine's read has no stored settings and falls
        // back to defaults.
        _serviceSettingsManager.ResetSecondaryIndividualSettings();
    }

    private PrimaryServiceSettingsDefaults GetPrimaryServiceSettingsDefaults()
    {
        try
        {
            // The async gRPC call is blocked on because the public methods are synchronous.
            // GetAwaiter().GetResult() rethrows the original exception rather than an
            // AggregateException.
            PrimaryServiceSettingsDefaults? defaults = _grpcPrimaryMigrationServiceClient.GetPrimaryServiceSettingsDefaults().GetAwaiter().GetResult();
            if (defaults == null)
            {
                throw new InvalidOperationException("Failed to get primary service settings defaults. Result was null.");
            }

            return defaults;
        }
        catch (Exception exc) when (exc is not InvalidOperationException)
        {
            // This handler runs only for exceptions other than InvalidOperationException. The
            // null-result exception above, and any InvalidOperationException raised by the client,
            // propagate unlogged and unwrapped. Everything else is logged and wrapped with the
            // original as the inner exception.
            _logger.LogError(exc, "Failed to get default settings for primary service.");
            throw new InvalidOperationException("Failed to get primary service settings defaults.", exc);
        }
    }
    
    private SecondaryServiceSettingsDefaults? GetSecondaryServiceSettingsDefaults(string machineName)
    {
        try
        {
            // Any failure is logged as a warning and turned into null, so the caller falls back to
            // the primary defaults; a null reply from the client leads to the same fallback.
            return _grpcPrimaryMigrationServiceClient.GetSecondaryServiceSettingsDefaults(machineName).GetAwaiter().GetResult();
        }
        catch (Exception exc)
        {
            _logger.LogWarning(exc, "Failed to get default settings from primary server for secondary service \"{MachineName}\".", machineName);
            return null;
        }
    }

    private static SecondaryServiceSettingsDefaults BuildSecondaryDefaultsFromPrimaryDefaults(PrimaryServiceSettingsDefaults defaults)
    {
        // Only the two fields that both settings types share are carried over from the primary
        // defaults.
        return new SecondaryServiceSettingsDefaults
        {
            MaxMigrationProcessesPerService = defaults.MaxMigrationProcessesPerService,
            ValidateSslCerts = defaults.ValidateSslCerts,
        };
    }

    private static SecondaryServiceSettingsDto BuildSecondaryServiceSettingsDto(SecondaryServiceSettings? settings, SecondaryServiceSettingsDefaults defaults)
    {
        // The fallback is all-or-nothing: when settings are stored, all of their fields are used
        // and none are mixed in from the defaults.
        SecondaryServiceSettings effective = settings ?? new SecondaryServiceSettings
        {
            MaxMigrationProcessesPerService = defaults.MaxMigrationProcessesPerService,
            ValidateSslCerts = defaults.ValidateSslCerts,
        };

        // Each setting is returned as a value/default pair so callers can tell whether it differs
        // from its default.
        return new SecondaryServiceSettingsDto
        {
            MaxMigrationProcessesPerService = new SettingValueDto<uint>
            {
                Value = effective.MaxMigrationProcessesPerService,
                DefaultValue = defaults.MaxMigrationProcessesPerService,
            },
            ValidateSslCerts = new SettingValueDto<bool>
            {
                Value = effective.ValidateSslCerts,
                DefaultValue = defaults.ValidateSslCerts,
            },
        };
    }

    private static PrimaryServiceSettingsDto BuildPrimaryServiceSettingsDto(PrimaryServiceSettings? settings, PrimaryServiceSettingsDefaults defaults)
    {
        // This uses the same all-or-nothing fallback as the secondary builder, covering all seven
        // primary fields.
        PrimaryServiceSettings effective = settings ?? new PrimaryServiceSettings
        {
            MaxMigrationProcessesPerService = defaults.MaxMigrationProcessesPerService,
            ValidateSslCerts = defaults.ValidateSslCerts,
            AllocateMigrationItemsBusyFirst = defaults.AllocateMigrationItemsBusyFirst,
            AutoUpgradeOutdatedSecondaryServices = defaults.AutoUpgradeOutdatedSecondaryServices,
            MaxConcurrentBatches = defaults.MaxConcurrentBatches,
            RedisLocation = defaults.RedisLocation,
            RunSecondaryService = defaults.RunSecondaryService,
        };

        // A null RedisLocation is reported as an empty string in both Value and DefaultValue, so
        // the DTO never carries null for it.
        return new PrimaryServiceSettingsDto
        {
            MaxMigrationProcessesPerService = new SettingValueDto<uint>
            {
                Value = effective.MaxMigrationProcessesPerService,
                DefaultValue = defaults.MaxMigrationProcessesPerService,
            },
            ValidateSslCerts = new SettingValueDto<bool>
            {
                Value = effective.ValidateSslCerts,
                DefaultValue = defaults.ValidateSslCerts,
            },
            AllocateMigrationItemsBusyFirst = new SettingValueDto<bool>
            {
                Value = effective.AllocateMigrationItemsBusyFirst,
                DefaultValue = defaults.AllocateMigrationItemsBusyFirst,
            },
            AutoUpgradeOutdatedSecondaryServices = new SettingValueDto<bool>
            {
                Value = effective.AutoUpgradeOutdatedSecondaryServices,
                DefaultValue = defaults.AutoUpgradeOutdatedSecondaryServices,
            },
            MaxConcurrentBatches = new SettingValueDto<uint>
            {
                Value = effective.MaxConcurrentBatches,
                DefaultValue = defaults.MaxConcurrentBatches,
            },
            RedisLocation = new SettingValueDto<string>
            {
                Value = effective.RedisLocation ?? string.Empty,
                DefaultValue = defaults.RedisLocation ?? string.Empty,
            },
            RunSecondaryService = new SettingValueDto<bool>
            {
                Value = effective.RunSecondaryService,
                DefaultValue = defaults.RunSecondaryService,
            },
        };
    }
}
