using MelveVia.Migrate.Common;

namespace ObbeNo.Domain.Common;

/// <summary>
/// One Exchange platform of a hosting company: its web services and autodiscovery addresses and
/// its Exchange version.
/// </summary>
public class HostedExchangePlatform
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string EWSUrl { get; set; } = string.Empty;

    public string AutoDiscoveryUrl { get; set; } = string.Empty;

    public ExchangeVersion ExchangeVersion { get; set; }
}
