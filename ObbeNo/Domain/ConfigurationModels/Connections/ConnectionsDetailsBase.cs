namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// Base of the stored settings of a platform connection. Each property that a migration needs
/// names, with ConnectionConfigMapAttribute, the Configuration property it fills.
/// </summary>
public abstract class ConnectionsDetailsBase
{
}
