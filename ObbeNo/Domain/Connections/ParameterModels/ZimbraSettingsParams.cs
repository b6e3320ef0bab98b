using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to a Zimbra server, as a request gives them.
/// </summary>
public class ZimbraSettingsParams : IPlatformConnectionSettingsParams
{
    public string? DomainName { get; set; }

    public string AdminUsername { get; set; } = string.Empty;

    public string AdminPassword { get; set; } = string.Empty;

    public string TestUsername { get; set; } = string.Empty;

    public string ServerAddress { get; set; } = string.Empty;

    public ConnectionProtocol RestConnectionProtocol { get; set; }

    public ConnectionProtocol SoapConnectionProtocol { get; set; }

    public int RestPort { get; set; }

    public int SoapPort { get; set; }
}
