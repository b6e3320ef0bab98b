/*
 * Rewrites the appsettings.json next to the running assembly using values from the parsed
 * arguments, with one entry point for each install target. Each public method reads and parses the
 * file, runs its own set of section updaters on the root object in place, and writes the result
 * back as indented JSON. The updaters change only sections that already exist as JSON objects and
 * skip missing ones without a message. The connection string is stored after passing through the
 * provider's Encrypt. Any failure is logged with a target-specific message and rethrown.
 */
using MelveVia.Installer.Utils.Interfaces;
using MelveVia.Installer.Utils.Models;
using NLog;
using ObbeNo.DataAccess;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MelveVia.Installer.Utils.Services
{
    /// <summary>
    /// Config service.
    /// </summary>
    /// <remarks>
    /// Initializes a new instance of the <see cref="ConfigService"/> class.
    /// </remarks>
    /// <param name="connectionStringProvider">Connection string provider.</param>
    internal class ConfigService(IConnectionStringProvider connectionStringProvider) : IConfigService
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger("ConfigService");
        /// <summary>
        /// Connection string provider.
        /// </summary>
        private readonly IConnectionStringProvider _connectionStringProvider = connectionStringProvider ?? throw new ArgumentNullException(nameof(connectionStringProvider));
        /// <summary>
        /// Service configuration file.
        /// </summary>
        private const string SERVICE_CONFIGURATION_FILE = "appsettings.json";
        /// <summary>
        /// Connection string sections.
        /// </summary>
        private const string CONNECTION_STRINGS_SECTION = "ConnectionStrings";
        /// <summary>
        /// Sql connection section.
        /// </summary>
        private const string SQL_CONNECTION_SECTION = "SqlConnection";

        /// <summary>
        /// For the API, only the gRPC ports and the connection string are updated.
        /// </summary>
        public void ApplyParametersForApi(Arguments arguments)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            try
            {
                var configurationFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SERVICE_CONFIGURATION_FILE);
                var fileContent = File.ReadAllText(configurationFile);
                // Invalid JSON throws and goes to the catch. A root that parses to anything other
                // than an object fails the check below, so the file is left as it was.
                var json = JsonNode.Parse(fileContent);
                if (json is JsonObject jsonFile)
                {
                    UpdateGrpcPorts(arguments, jsonFile);
                    UpdateConnectionString(arguments, jsonFile);
                    // The whole tree is serialized again, so the original spacing of the file is
                    // not kept.
                    var updatedJson = json?.ToJsonString(new JsonSerializerOptions() { WriteIndented = true });
                    // The file is overwritten in place; nothing is written unless the root was an
                    // object.
                    File.WriteAllText(configurationFile, updatedJson);
                }
            }

            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to change API configuration file");
                throw;
            }
        }

        /// <summary>
        /// The migration service gets the same updates as the API, plus the ServiceConfig section.
        /// Each updater touches a different section, so their order does not change the result.
        /// </summary>
        public void ApplyParametersForMigrationService(Arguments arguments)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            try
            {
                var configurationFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SERVICE_CONFIGURATION_FILE);
                var fileContent = File.ReadAllText(configurationFile);
                var json = JsonNode.Parse(fileContent);
                if (json is JsonObject jsonFile)
                {
                    UpdateServiceConfig(arguments, jsonFile);
                    UpdateGrpcPorts(arguments, jsonFile);
                    UpdateConnectionString(arguments, jsonFile);
                    var updatedJson = json?.ToJsonString(new JsonSerializerOptions() { WriteIndented = true });
                    File.WriteAllText(configurationFile, updatedJson);
                }
            }

            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to change service configuration file");
                throw;
            }
        }

        /// <summary>
        /// This method does not check arguments for null at the start. A null value fails only
        /// inside UpdateConnectionString, and only when the ConnectionStrings section exists.
        /// </summary>
        public void ApplyParametersForStatsProcessor(Arguments arguments)
        {
            try
            {
                var configurationFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SERVICE_CONFIGURATION_FILE);
                var fileContent = File.ReadAllText(configurationFile);
                var json = JsonNode.Parse(fileContent);
                if (json is JsonObject jsonFile)
                {
                    UpdateConnectionString(arguments, jsonFile);
                    var updatedJson = json?.ToJsonString(new JsonSerializerOptions() { WriteIndented = true });
                    File.WriteAllText(configurationFile, updatedJson);
                }
            }

            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to change Stats Processor configuration file");
                throw;
            }
        }

        /// <summary>
        /// The service controller gets the same set of updates as the API, differing only in its
        /// log message.
        /// </summary>
        public void ApplyParametersForServiceController(Arguments arguments)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            try
            {
                var configurationFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SERVICE_CONFIGURATION_FILE);
                var fileContent = File.ReadAllText(configurationFile);
                var json = JsonNode.Parse(fileContent);
                if (json is JsonObject jsonFile)
                {
                    UpdateGrpcPorts(arguments, jsonFile);
                    UpdateConnectionString(arguments, jsonFile);
                    var updatedJson = json?.ToJsonString(new JsonSerializerOptions() { WriteIndented = true });
                    File.WriteAllText(configurationFile, updatedJson);
                }
            }

            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to change service controller configuration file");
                throw;
            }
        }

        /// <summary>
        /// Update connection string.
        /// </summary>
        /// <param name="arguments">Arguments.</param>
        /// <param name="rootObj">Configuration file object.</param>
        private void UpdateConnectionString(Arguments arguments, JsonObject rootObj)
        {
            // The key is written only when "ConnectionStrings" exists and is an object. Inside it,
            // "SqlConnection" is replaced if present and added if not.
            if (rootObj[CONNECTION_STRINGS_SECTION] is JsonObject connectionStringSection)
            {
                // The value written to the file is what the provider's Encrypt returns, not the
                // plain argument.
                var encryptedConnectionString = _connectionStringProvider.Encrypt(arguments.ConnectionString);
                connectionStringSection[SQL_CONNECTION_SECTION] = encryptedConnectionString;
            }
        }

        /// <summary>
        /// Update GRPC ports.
        /// </summary>
        /// <param name="arguments">Arguments.</param>
        /// <param name="rootObj">Configuration file object.</param>
        private static void UpdateGrpcPorts(Arguments arguments, JsonObject rootObj)
        {
            const string PORT_SETTINGS_SECTION = "GrpcServicePortsConfig";
            if (rootObj[PORT_SETTINGS_SECTION] is JsonObject serviceConfigSection)
            {
                // These four keys are overwritten or added from the arguments; any other keys in
                // the section are kept.
                serviceConfigSection["PrimaryServicePort"] = arguments.PrimaryServicePort;
                serviceConfigSection["SecondaryServicePort"] = arguments.SecondaryServicePort;
                serviceConfigSection["ResultsLogsServicePort"] = arguments.ResultsLogsServicePort;
                serviceConfigSection["ServiceControllerPort"] = arguments.ServiceControllerPort;
            }
        }

        /// <summary>
        /// Update service config.
        /// </summary>
        /// <param name="arguments">Arguments.</param>
        /// <param name="rootObj">Configuration file object.</param>
        private static void UpdateServiceConfig(Arguments arguments, JsonObject rootObj)
        {
            const string SERVICE_CONFIG_SECTION = "ServiceConfig";
            if (rootObj[SERVICE_CONFIG_SECTION] is JsonObject serviceConfigSection)
            {
                // These values are copied straight from the install flags and the per-node limit
                // in the arguments, with no checks on their range.
                serviceConfigSection["RunPrimaryService"] = arguments.InstallPrimary;
                serviceConfigSection["RunSecondaryService"] = arguments.InstallSecondary;
                serviceConfigSection["MaxUsersPerNode"] = arguments.MaxUsersPerNode;
            }
        }
    }
}
