/*
 * Builds the engine's Configuration for a batch from the customer's stored platform connections.
 * MergeConnectionsToConfiguration starts from the batch's stored configuration, or a blank one. It
 * checks each connection through GetCustomerConnection, sets the export or import platform, and
 * passes the decrypted settings from ReadSettings to ConnectionConfigMapHelper.Apply with the side
 * to fill. GetConnectionConfiguration does the same for one connection on a blank configuration.
 * MergeConnectionFiles separately copies each connection's file into the batch's files.
 * Configurations are only returned here and never saved.
 */
using System.Text.Json;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Common.EncryptionManager;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Interfaces;

namespace ObbeNo.Domain.ConfigurationManagment;

/// <summary>
/// Writes a batch's connections into its configuration: the source connection's platform and
/// settings (its ConnectionConfigMap source mappings), then the destination's; a connection's file
/// becomes a batch file of the same name, the Configuration property that holds its path.
/// </summary>
public class ConnectionConfigurationHelper : IConnectionConfigurationHelper
{
    /// <summary>
    /// Set once in the constructor, which rejects null for each of these six dependencies, so the
    /// methods below do not null-check them.
    /// </summary>
    private readonly IPlatformConnectionRepository _platformConnectionRepository;
    private readonly IPlatformConnectionFileRepository _platformConnectionFileRepository;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IConfigurationFileRepository _configurationFileRepository;
    private readonly IConnectionEncryption _connectionEncryption;
    private readonly IUserInfoProvider _userInfoProvider;

    public ConnectionConfigurationHelper(IPlatformConnectionRepository platformConnectionRepository, IPlatformConnectionFileRepository platformConnectionFileRepository,
        IConfigurationRepository configurationRepository, IConfigurationFileRepository configurationFileRepository, IConnectionEncryption connectionEncryption,
        IUserInfoProvider userInfoProvider)
    {
        _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
        _platformConnectionFileRepository = platformConnectionFileRepository ?? throw new ArgumentNullException(nameof(platformConnectionFileRepository));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _configurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
        _connectionEncryption = connectionEncryption ?? throw new ArgumentNullException(nameof(connectionEncryption));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
    }

    public Configuration MergeConnectionsToConfiguration(int sourceConnectionId, int destinationConnectionId, Guid customerId, Guid configurationId)
    {
        // A missing batch row and an empty stored string both lead to a blank Configuration rather
        // than an error.
        var stored = _configurationRepository.GetById(configurationId)?.Configuration;
        var configuration = string.IsNullOrEmpty(stored)
            ? new Configuration()
            : ConfigurationUtils.DeserializeConfiguration(stored, configurationId, false);

        // Throws before the platform is set if the source connection is unknown or belongs to
        // another customer.
        var source = GetCustomerConnection(sourceConnectionId, customerId);
        // Converted by the enum's underlying value, so the connection's Platform number must be
        // the one MigrationPlatformExport uses for that platform.
        configuration.MigrationPlatform = (MigrationPlatformExport)source.Platform;
        // Passing Source tells Apply which side's ConnectionConfigMap names to use, so one
        // settings class can fill either side.
        ConnectionConfigMapHelper.Apply(configuration, ReadSettings(source), PlatformConnectionType.Source);

        // If this check throws, the source side is already written into the local object, but
        // nothing has been persisted.
        var destination = GetCustomerConnection(destinationConnectionId, customerId);
        configuration.MigrationPlatformImport = (MigrationPlatformImport)destination.Platform;
        ConnectionConfigMapHelper.Apply(configuration, ReadSettings(destination), PlatformConnectionType.Destination);

        return configuration;
    }

    public void MergeConnectionFiles(int sourceConnectionId, int destinationConnectionId, Guid configurationId)
    {
        // Source first, then destination; if both ids are equal, that connection's file is
        // inserted twice.
        foreach (var connectionId in new[] { sourceConnectionId, destinationConnectionId })
        {
            // Looked up by connection id for the current instance, not by customer.
            var file = _platformConnectionFileRepository.GetConnectionFileByConnectionId(connectionId, InstanceHelper.GetInstanceId());
            // A connection with no file, or a file with no name, adds nothing, and the loop goes
            // on to the other connection.
            if (file?.Name == null)
            {
                continue;
            }

            // Only name and data are copied, together with the current user's id and a fixed true
            // flag.
            _configurationFileRepository.Insert(new ConfigurationFile
            {
                ConfigurationId = configurationId,
                Name = file.Name,
                Data = file.Data
            }, _userInfoProvider.CurrentUser.UserId, true);
        }
    }

    /// <summary>
    /// Unlike the merge, this starts from a blank Configuration and ignores any stored batch
    /// configuration.
    /// </summary>
    public Configuration GetConnectionConfiguration(int connectionId, Guid customerId)
    {
        var connection = GetCustomerConnection(connectionId, customerId);
        var configuration = new Configuration();
        // Any connection type other than Source is treated as a destination.
        if (connection.ConnectionType == PlatformConnectionType.Source)
        {
            configuration.MigrationPlatform = (MigrationPlatformExport)connection.Platform;
            ConnectionConfigMapHelper.Apply(configuration, ReadSettings(connection), PlatformConnectionType.Source);
        }
        else
        {
            configuration.MigrationPlatformImport = (MigrationPlatformImport)connection.Platform;
            ConnectionConfigMapHelper.Apply(configuration, ReadSettings(connection), PlatformConnectionType.Destination);
        }

        return configuration;
    }

    /// <summary>
    /// A missing id and another customer's id throw the same InvalidOperationException, so callers
    /// cannot tell them apart by exception type.
    /// </summary>
    private PlatformConnectionEntry GetCustomerConnection(int connectionId, Guid customerId)
    {
        var connection = _platformConnectionRepository.GetById(connectionId);
        if (connection == null || connection.CustomerId != customerId)
        {
            throw new InvalidOperationException($"Connection {connectionId} is no connection of customer {customerId}.");
        }

        return connection;
    }

    /// <summary>
    /// Settings are stored in two parts: the name of a settings class and its encrypted JSON.
    /// </summary>
    private ConnectionsDetailsBase ReadSettings(PlatformConnectionEntry connection)
    {
        var typeName = _platformConnectionRepository.GetSettingsType(connection.Id);
        var settings = _platformConnectionRepository.GetSettings(connection.Id);
        // Resolves the short name in ConnectionsDetailsBase's own assembly and namespace. A stored
        // ConnectionDetailsExchangeModel becomes
        // ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsExchangeModel, and a
        // class outside that namespace gives null.
        var type = typeName == null ? null : typeof(ConnectionsDetailsBase).Assembly.GetType($"{typeof(ConnectionsDetailsBase).Namespace}.{typeName}");
        // A null or unknown class name, or null or empty settings, throw here before any
        // decryption.
        if (type == null || string.IsNullOrEmpty(settings))
        {
            throw new InvalidOperationException($"Connection {connection.Id} has no stored settings.");
        }

        // Decrypts first, then deserializes into the resolved runtime type, so the derived class's
        // properties and their mapping attributes are present. The cast to the base only fits the
        // return type.
        return (ConnectionsDetailsBase)JsonSerializer.Deserialize(_connectionEncryption.Decrypt(settings), type)!;
    }
}
