namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to a Box enterprise, as a request gives them.
/// </summary>
public class BoxSettingsParams : IPlatformConnectionSettingsParams
{
    public string AdminEmail { get; set; } = string.Empty;

    public string TestUsername { get; set; } = string.Empty;

    public string JwtConfigurationFile { get; set; } = string.Empty;
}
