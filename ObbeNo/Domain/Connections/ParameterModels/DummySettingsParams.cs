namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to the test platform, which makes up its data, as a request gives them.
/// </summary>
public class DummySettingsParams : IPlatformConnectionSettingsParams
{
}
