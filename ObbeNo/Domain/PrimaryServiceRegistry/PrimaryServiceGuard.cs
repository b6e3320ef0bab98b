using MelveVia.Grpc.Common.Interfaces;
using NLog;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.Domain.PrimaryServiceRegistry;

/// <summary>
/// Keeps one primary migration service alive at a time through the master registry: the primary
/// writes its machine name there and, while it runs, refreshes the timestamp every minute. A
/// primary whose timestamp is younger than three minutes is alive; another machine then does not
/// take its place. Clients find the primary's host (and the web API's URL) in the same row.
/// </summary>
public class PrimaryServiceGuard : IPrimaryServiceGuard, IDisposable
{
    public static readonly TimeSpan AliveInterval = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan AliveTimeout = TimeSpan.FromMinutes(3);

    private static readonly Logger Logger = LogManager.GetLogger(nameof(PrimaryServiceGuard));

    private readonly IMasterRegistryRepository _masterRegistryRepository;
    private readonly object _gate = new();
    private Timer? _aliveTimer;

    public PrimaryServiceGuard(IMasterRegistryRepository masterRegistryRepository)
    {
        _masterRegistryRepository = masterRegistryRepository ?? throw new ArgumentNullException(nameof(masterRegistryRepository));
    }

    public void RegisterPrimaryService(bool updateAliveStatus = true)
    {
        try
        {
            if (IsOtherPrimaryAlive(_masterRegistryRepository.Get(), DateTime.UtcNow))
            {
                Logger.Warn("The primary service of another machine is alive; this machine is not registered.");
                return;
            }
        }
        catch (Exception ex)
        {
            // Before the database is set up there is no registry yet; the next call registers.
            Logger.Warn("Failed to read the master registry: {0}", ex.Message);
            return;
        }

        MarkAlive();

        lock (_gate)
        {
            if (updateAliveStatus && _aliveTimer == null)
            {
                _aliveTimer = new Timer(_ => MarkAlive(), null, AliveInterval, AliveInterval);
            }
        }
    }

    public bool IsThereRunningPrimaryService()
    {
        return IsOtherPrimaryAlive(_masterRegistryRepository.Get(), DateTime.UtcNow);
    }

    public string GetPrimaryServiceHost()
    {
        var host = _masterRegistryRepository.Get()?.MasterEndpoint;
        return string.IsNullOrEmpty(host) ? Environment.MachineName : host;
    }

    public string GetPrimaryServiceUrl()
    {
        return _masterRegistryRepository.Get()?.PrimaryServiceUrl;
    }

    public void Dispose()
    {
        lock (_gate)
        {
            _aliveTimer?.Dispose();
            _aliveTimer = null;
        }
    }

    /// <summary>
    /// Whether the registry names a primary on another machine that has marked itself alive within
    /// the timeout.
    /// </summary>
    public static bool IsOtherPrimaryAlive(MasterRegistryEntry? entry, DateTime utcNow)
    {
        return entry != null
               && !string.IsNullOrEmpty(entry.MasterEndpoint)
               && !string.Equals(entry.MasterEndpoint, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
               && utcNow - entry.Timestamp.ToUniversalTime() < AliveTimeout;
    }

    private void MarkAlive()
    {
        try
        {
            _masterRegistryRepository.Update(new MasterRegistryEntry { MasterEndpoint = Environment.MachineName, Timestamp = DateTime.UtcNow });
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to mark the primary service alive");
        }
    }
}
