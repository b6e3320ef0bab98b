using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace ObbeNo.Domain.Connections;

/// <summary>
/// Keeps one platform's connections of the current user's customer: the settings come in as
/// <typeparamref name="TParams"/> and are stored, encrypted, as <typeparamref name="TDetails"/>.
/// </summary>
public interface IPlatformConnectionService<in TParams, TDetails>
    where TParams : IPlatformConnectionSettingsParams
    where TDetails : ConnectionsDetailsBase
{
    /// <summary>
    /// Stores a new connection. Throws DuplicateConnectionNameException when the customer has a
    /// connection of that type with the name, UnsupportedConnectionTypeException when the platform
    /// cannot be that side of a migration.
    /// </summary>
    PlatformConnectionUnencryptedEntry<TDetails> Create(string name, PlatformConnectionType connectionType, TParams settings);

    /// <summary>
    /// The connection; null when there is none with the id. Throws
    /// UnsupportedConnectionTypeException when the connection is of another platform.
    /// </summary>
    PlatformConnectionUnencryptedEntry<TDetails>? Get(int id);

    /// <summary>
    /// Renames the connection and replaces its settings; secrets left empty keep their stored
    /// value unless named in <paramref name="resetSecrets"/>. Null when there is no connection
    /// with the id.
    /// </summary>
    PlatformConnectionUnencryptedEntry<TDetails>? Update(int id, string name, TParams settings, IReadOnlyCollection<string> resetSecrets);

    /// <summary>
    /// Changes some of the connection's stored settings (the values an Azure AD application set-up
    /// writes back), keeping the others. Null when there is no connection with the id.
    /// </summary>
    PlatformConnectionUnencryptedEntry<TDetails>? UpdateSettings(int id, Action<TDetails> update);
}
