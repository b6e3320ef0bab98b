using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections;

/// <summary>
/// Stores a connection of the current user's customer from one side of a batch's configuration:
/// the settings the configuration holds for that side become the connection's settings.
/// </summary>
public interface IPlatformConnectionCreator
{
    /// <summary>
    /// Throws DuplicateConnectionNameException when the customer has a connection of that type
    /// with the name, UnsupportedConnectionTypeException when no connection keeps the platform.
    /// </summary>
    PlatformConnectionSetting Create(string name, PlatformConnectionType connectionType, int platform, Configuration configuration);
}

/// <summary>
/// A platform's connection service as <see cref="PlatformConnectionCreator"/> asks it: whether it
/// keeps the platform on the side, and the connection made from a configuration.
/// </summary>
public interface IConfigurationConnectionStore
{
    bool Keeps(PlatformConnectionType connectionType, int platform);

    PlatformConnectionSetting Create(string name, PlatformConnectionType connectionType, int platform, Configuration configuration);
}
