namespace ObbeNo.Domain.Settings;

/// <summary>
/// The web API's "ApplicationConfig" settings section. No caller reads a member of it yet (the keys
/// that <c>WebConstants</c> names under it are read from the configuration directly).
/// </summary>
public class ApplicationConfig
{
}
