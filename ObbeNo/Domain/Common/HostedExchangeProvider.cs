namespace ObbeNo.Domain.Common;

/// <summary>
/// A hosting company that offers Exchange, with the platforms (servers) it runs.
/// </summary>
public class HostedExchangeProvider
{
    public string Name { get; set; } = string.Empty;

    public List<HostedExchangePlatform> Platforms { get; set; } = [];
}
