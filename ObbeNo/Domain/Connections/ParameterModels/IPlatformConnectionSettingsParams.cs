namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a platform connection as a request gives them.
/// </summary>
public interface IPlatformConnectionSettingsParams
{
}
