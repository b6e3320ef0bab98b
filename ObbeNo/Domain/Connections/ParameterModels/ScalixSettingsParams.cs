namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to a Scalix server, as a request gives them.
/// </summary>
public class ScalixSettingsParams : IPlatformConnectionSettingsParams
{
    public string ServerAddress { get; set; } = string.Empty;

    public string ServerNames { get; set; } = string.Empty;

    public string AdminUsername { get; set; } = string.Empty;

    public string AdminPassword { get; set; } = string.Empty;

    public string TestUsername { get; set; } = string.Empty;
}
