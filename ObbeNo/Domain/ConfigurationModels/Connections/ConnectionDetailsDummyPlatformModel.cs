namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to the test platform, which makes up its data; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsDummyPlatformModel : ConnectionsDetailsBase
{
}
