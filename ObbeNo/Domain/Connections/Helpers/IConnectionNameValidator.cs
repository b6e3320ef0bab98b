using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections.Helpers;

/// <summary>
/// Tells whether a connection name is taken among the current customer's connections.
/// </summary>
public interface IConnectionNameValidator
{
    /// <summary>
    /// Whether the customer has a connection of the type with the name, ignoring case.
    /// </summary>
    bool ConnectionNameExistsForCustomerAndPlatformType(string connectionName, PlatformConnectionType connectionType);
}
