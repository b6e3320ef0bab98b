using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

using Microsoft.Extensions.Hosting;

using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace MelveVia.Web.API;

public class ApiHostUrlUpdater(ILogger<ApiHostUrlUpdater> logger, IHostApplicationLifetime lifetime, IServer server, IMasterRegistryRepository repository) : BackgroundService
{
    private readonly ILogger<ApiHostUrlUpdater> _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    private readonly IHostApplicationLifetime _lifetime = lifetime ?? throw new ArgumentNullException(nameof(lifetime));
    private readonly IServer _server = server ?? throw new ArgumentNullException(nameof(server));
    private readonly IMasterRegistryRepository _repository = repository ?? throw new ArgumentNullException(nameof(repository));

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Wait until the application has fully started
        var tcs = new TaskCompletionSource();
        // Register runs the callback at once if startup has already happened, so the wait cannot
        // miss the event. Addresses are read only after the server has started.
        _lifetime.ApplicationStarted.Register(() => tcs.SetResult());
        await tcs.Task;

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                var addressesFeature = _server.Features.Get<IServerAddressesFeature>();
                var addresses = addressesFeature?.Addresses;
                var baseUrl = GetBaseUrl(addresses);

                // Update the master registry with the service's base URL.
                if (!string.IsNullOrEmpty(baseUrl))
                {
                    var now = DateTime.UtcNow;
                    var masterRegistry = new MasterRegistryEntry
                    {
                        Timestamp = now,
                        PrimaryServiceUrl = baseUrl,
                    };

                    // Each pass writes a fresh entry stamped with the current UTC time, so the
                    // timestamp shows when this service last wrote its URL.
                    _repository.Update(masterRegistry);

                    _logger.LogTrace("Updated master registry with service url: {BaseUrl}", baseUrl);
                }
            }
            catch (Exception ex)
            {
                // A failed update is logged and tried again after the interval.
                _logger.LogError(ex, "Error occurred updating master registry on service registration.");
            }

            // Delay for a set interval (every 10 minutes), after a failed update too; stopping
            // cancels the delay and ends the loop.
            await Task.Delay(TimeSpan.FromSeconds(600), stoppingToken);
        }
    }

    private string GetBaseUrl(ICollection<string>? addresses)
    {
        if (addresses is null)
            return string.Empty;

        // Loop through each candidate and return the first usable one.
        foreach (var candidate in addresses)
        {
            if (string.IsNullOrWhiteSpace(candidate))
                continue;

            // Try to create an absolute URI.
            if (!Uri.TryCreate(candidate, UriKind.Absolute, out var uri) || IsWildcardHost(uri.Host))
            {
                _logger.LogTrace("Address at '{Candidate}' usable. Skipping...", candidate);
                continue;
            }

            // Return authority (hostname + optional port) without the protocol.
            return uri.IsDefaultPort ? uri.Host : uri.Authority;
        }

        return string.Empty;
    }

    private static bool IsWildcardHost(string host)
    {
        if (string.IsNullOrEmpty(host))
            return true;

        // Common wildcard checks:
        if (host == "0.0.0.0" || host == "+")
            return true;

        // If host is "[::]" (IPv6 wildcard) or "[::0]", strip out the brackets.
        var stripped = host.Trim('[', ']');
        // Hostnames fail to parse and count as usable. Only the IPv4 and IPv6 any-addresses are
        // treated as wildcards here.
        return System.Net.IPAddress.TryParse(stripped, out var addr)
               && (addr.Equals(System.Net.IPAddress.Any) || addr.Equals(System.Net.IPAddress.IPv6Any));
    }
}
