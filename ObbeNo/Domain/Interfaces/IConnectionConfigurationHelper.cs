using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Interfaces;

/// <summary>
/// Puts a batch's source and destination connections into its configuration.
/// </summary>
public interface IConnectionConfigurationHelper
{
    /// <summary>
    /// The batch's configuration (a new one when the batch has none yet) with the platforms and
    /// settings of the two connections of the customer.
    /// </summary>
    Configuration MergeConnectionsToConfiguration(int sourceConnectionId, int destinationConnectionId, Guid customerId, Guid configurationId);

    /// <summary>
    /// Copies the files of the two connections to the batch's files.
    /// </summary>
    void MergeConnectionFiles(int sourceConnectionId, int destinationConnectionId, Guid configurationId);

    /// <summary>
    /// A new configuration with the platform and settings of one connection of the customer, on
    /// the side the connection takes (a centralised-logging connection's storage as the destination).
    /// </summary>
    Configuration GetConnectionConfiguration(int connectionId, Guid customerId);
}
