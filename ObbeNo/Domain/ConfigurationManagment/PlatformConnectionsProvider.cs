using ObbeNo.Domain.Interfaces;

namespace ObbeNo.Domain.ConfigurationManagment;

/// <summary>
/// The scan process's platform connection provider (see IPlatformConnectionProvider).
/// </summary>
public class PlatformConnectionsProvider : IPlatformConnectionProvider
{
}
