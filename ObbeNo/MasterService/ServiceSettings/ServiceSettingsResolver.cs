/*
 * Decides which service settings apply, reading stored rows through the settings manager and
 * falling back to defaults built from the defaults cache. CheckServiceSettings stores those
 * defaults as the primary settings when none exist, and the getters never store anything. A
 * machine's secondary settings fall back first to the stored secondary defaults, then to the
 * primary settings.
 */
using NLog;
using ObbeNo.Domain.Settings;

namespace ObbeNo.MasterService.ServiceSettings;

public class ServiceSettingsResolver : IServiceSettingsResolver
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(ServiceSettingsResolver));

    private readonly IServiceSettingsManager _serviceSettingsManager;
    private readonly IServiceSettingsDefaultsCache _defaultsCache;

    public ServiceSettingsResolver(IServiceSettingsManager serviceSettingsManager, IServiceSettingsDefaultsCache defaultsCache)
    {
        _serviceSettingsManager = serviceSettingsManager ?? throw new ArgumentNullException(nameof(serviceSettingsManager));
        _defaultsCache = defaultsCache ?? throw new ArgumentNullException(nameof(defaultsCache));
    }

    public void CheckServiceSettings()
    {
        if (_serviceSettingsManager.GetPrimarySettings() == null)
        {
            Logger.Info("No primary service settings are stored; storing the defaults.");
            _serviceSettingsManager.InsertOrUpdatePrimarySettings(GetPrimaryDefaults());
        }
    }

    /// <summary>
    /// When no primary row is stored, fresh defaults are returned but not saved;
    /// CheckServiceSettings is what persists them.
    /// </summary>
    public PrimaryServiceSettings GetPrimaryServiceSettings() =>
        _serviceSettingsManager.GetPrimarySettings()?.Settings ?? GetPrimaryDefaults();

    public SecondaryServiceSettings GetSecondaryServiceSettings(string machineName)
    {
        ArgumentException.ThrowIfNullOrEmpty(machineName);

        // The last fallback is the primary settings, which this method returns as its secondary
        // settings type.
        return _serviceSettingsManager.GetSecondarySettings(machineName)?.Settings
               ?? _serviceSettingsManager.GetSecondaryDefaultSettings()?.Settings
               ?? GetPrimaryServiceSettings();
    }

    private PrimaryServiceSettings GetPrimaryDefaults()
    {
        var defaults = _defaultsCache.GetPrimaryDefaults();
        // A new object is built on each call from the seven cached values, so neither callers nor
        // the store get the cache's own object.
        return new PrimaryServiceSettings
        {
            MaxMigrationProcessesPerService = defaults.MaxMigrationProcessesPerService,
            ValidateSslCerts = defaults.ValidateSslCerts,
            AllocateMigrationItemsBusyFirst = defaults.AllocateMigrationItemsBusyFirst,
            AutoUpgradeOutdatedSecondaryServices = defaults.AutoUpgradeOutdatedSecondaryServices,
            MaxConcurrentBatches = defaults.MaxConcurrentBatches,
            RedisLocation = defaults.RedisLocation,
            RunSecondaryService = defaults.RunSecondaryService
        };
    }
}
