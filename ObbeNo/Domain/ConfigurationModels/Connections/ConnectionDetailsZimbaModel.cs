/*
 * Holds the settings of a Zimbra source. All nine properties map only to the Source side, each to
 * a Zimbra-prefixed Configuration property. The connection keeps two ConnectionProtocol settings
 * and two ports, one of each named for SOAP, set apart from each other.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to a Zimbra server; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsZimbaModel : ConnectionsDetailsBase
{
    [ConnectionConfigMap(PlatformConnectionType.Source, "ZimbraDomain")]
    public string Domain { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ZimbraAdminName")]
    public string AdminName { get; set; } = string.Empty;

    /// <summary>
    /// Marked WriteOnlySecret with no name.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ZimbraAdminPassword")]
    [WriteOnlySecret]
    public string AdminPassword { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ZimbraTestUserName")]
    public string TestUserName { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ZimbraServerAddress")]
    public string ServerAddress { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "ZimbraConnectionProtocol")]
    public ConnectionProtocol ZimbraConnectionProtocol { get; set; }

    /// <summary>
    /// Set apart from the protocol above, so the two connections can use different protocols.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ZimbraSoapConnectionProtocol")]
    public ConnectionProtocol ZimbraSoapConnectionProtocol { get; set; }

    /// <summary>
    /// Both ports are ints that start at 0 on a new model, so a port left unset stays 0.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "ZimbraRESTPort")]
    public int RestPort { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "ZimbraSOAPPort")]
    public int SoapPort { get; set; }
}
