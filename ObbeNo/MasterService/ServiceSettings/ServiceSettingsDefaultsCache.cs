using System.Collections.Concurrent;
using MelveVia.Grpc.Common.Models;
using Microsoft.Extensions.Options;
using ObbeNo.MigrationInterface.Grpc;

namespace ObbeNo.MasterService.ServiceSettings;

/// <summary>
/// The defaults of a service follow what its installer chose (ServiceConfig): as many worker
/// processes as MaxUsersPerNode, the secondary part as RunSecondaryService; certificates are
/// validated, items go to the least busy secondary, batches are not limited, and Redis runs on
/// the database server.
/// </summary>
public class ServiceSettingsDefaultsCache : IServiceSettingsDefaultsCache
{
    private readonly IOptions<ServiceConfig> _serviceConfig;
    private readonly ConcurrentDictionary<string, SecondaryServiceSettingsDefaults> _secondaryDefaults = new(StringComparer.OrdinalIgnoreCase);

    public ServiceSettingsDefaultsCache(IOptions<ServiceConfig> serviceConfig)
    {
        _serviceConfig = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));
    }

    public PrimaryServiceSettingsDefaults GetPrimaryDefaults()
    {
        var own = GetOwnSecondaryDefaults(_serviceConfig.Value);
        return new PrimaryServiceSettingsDefaults
        {
            MaxMigrationProcessesPerService = own.MaxMigrationProcessesPerService,
            ValidateSslCerts = own.ValidateSslCerts,
            AllocateMigrationItemsBusyFirst = false,
            AutoUpgradeOutdatedSecondaryServices = false,
            MaxConcurrentBatches = 0,
            RedisLocation = string.Empty,
            RunSecondaryService = _serviceConfig.Value.RunSecondaryService
        };
    }

    public SecondaryServiceSettingsDefaults GetSecondaryDefaults(string secondaryId) =>
        !string.IsNullOrEmpty(secondaryId) && _secondaryDefaults.TryGetValue(secondaryId, out var defaults) ? defaults : null;

    public void SetSecondaryDefaults(string secondaryId, SecondaryServiceSettingsDefaults defaults)
    {
        if (!string.IsNullOrEmpty(secondaryId) && defaults != null)
        {
            _secondaryDefaults[secondaryId] = defaults;
        }
    }

    /// <summary>
    /// The defaults a secondary reports of itself.
    /// </summary>
    public static SecondaryServiceSettingsDefaults GetOwnSecondaryDefaults(ServiceConfig serviceConfig) => new()
    {
        MaxMigrationProcessesPerService = (uint)Math.Max(0, serviceConfig.MaxUsersPerNode),
        ValidateSslCerts = true
    };
}
