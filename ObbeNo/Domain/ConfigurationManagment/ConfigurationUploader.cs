/*
 * Turns an uploaded configuration file into a new batch. The file is parsed first, and a project
 * name is reserved when a new project is wanted. Source and destination connections are then
 * looked up or created. A project is inserted or chosen by licence, the connection pair is found
 * or added, and finally the batch row and its items are inserted. A stored connection is reused
 * only when its settings, mapped back into a Configuration, agree with the uploaded values for
 * that side. Every false return leaves result null.
 */
using System.Reflection;
using System.Text.Json;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Common.EncryptionManager;
using ObbeNo.Common.User;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.Exceptions;
using ObbeNo.Domain.License;
using ObbeNo.Domain.UsersExport;
using ObbeNo.Domain.Utils;

namespace ObbeNo.Domain.ConfigurationManagment;

/// <summary>
/// Takes an uploaded configuration file (from the temp folder) into a batch with its items. Its
/// source and destination are the customer's connections of the configuration's platforms whose
/// settings are the configuration's, created from them where the customer has none; the batch goes
/// into a new project named after it, or into the project licensed for the destination's domain.
/// </summary>
public class ConfigurationUploader : IConfigurationUploader
{
    // A name in use is followed by "name (1)" … "name (99)".
    private const int MaxNameNumber = 99;

    private readonly IStorageLocationManager _storageLocationManager;
    private readonly IUserInfoProvider _userInfoProvider;
    private readonly IProjectRepository _projectRepository;
    private readonly IProjectConnectionRepository _projectConnectionRepository;
    private readonly IPlatformConnectionRepository _platformConnectionRepository;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IConnectionEncryption _connectionEncryption;
    private readonly ILicenseManager _licenseManager;
    private readonly IPlatformConnectionCreator _platformConnectionCreator;
    private readonly IUserManager _userManager;
    private readonly IConnectionFactory _connectionFactory;

    public ConfigurationUploader(IStorageLocationManager storageLocationManager, IUserInfoProvider userInfoProvider, IProjectRepository projectRepository,
        IProjectConnectionRepository projectConnectionRepository, IPlatformConnectionRepository platformConnectionRepository,
        IConfigurationRepository configurationRepository, IConnectionEncryption connectionEncryption, ILicenseManager licenseManager,
        IPlatformConnectionCreator platformConnectionCreator, IUserManager userManager, IConnectionFactory connectionFactory)
    {
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
        _projectConnectionRepository = projectConnectionRepository ?? throw new ArgumentNullException(nameof(projectConnectionRepository));
        _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _connectionEncryption = connectionEncryption ?? throw new ArgumentNullException(nameof(connectionEncryption));
        _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        _platformConnectionCreator = platformConnectionCreator ?? throw new ArgumentNullException(nameof(platformConnectionCreator));
        _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
    }

    public bool UploadConfiguration(string configurationName, string configurationFilePath, bool createNewProject,
        out UploadConfigurationErrorCode? errorCode, out UploadConfigurationResult? result)
    {
        // Both outputs are cleared first. A false return then always has a null result, and
        // errorCode holds a cause where one is set.
        errorCode = null;
        result = null;
        var user = _userInfoProvider.CurrentUser;

        Configuration configuration;
        try
        {
            // The file is parsed with an empty batch id; the real id is assigned once the batch
            // exists. Only I/O, access, argument and invalid-operation exceptions become
            // InvalidConfiguration; any other exception propagates.
            var location = FileHelper.GetSafeFullPath(_storageLocationManager.GetTempFolder(false), configurationFilePath);
            configuration = ConfigurationUtils.DeserializeConfiguration(File.ReadAllText(location), Guid.Empty, false);
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or UnauthorizedAccessException or ArgumentException)
        {
            errorCode = UploadConfigurationErrorCode.InvalidConfiguration;
            return false;
        }

        // The customer's projects are loaded once and used both for the name check and for the
        // licence lookup.
        var projects = _projectRepository.GetProjectsByCustomerId(user.CustomerId).ToList();
        string? projectName = null;
        if (createNewProject)
        {
            // Names are compared with each project's Domain, ignoring case. For example, with
            // "Acme" and "Acme (1)" taken, the project becomes "Acme (2)". When "Acme" through
            // "Acme (99)" all exist, the upload fails with AllProjectsExist.
            projectName = FreeName(configurationName.Trim(), name => projects.Any(p => string.Equals(p.Domain, name, StringComparison.OrdinalIgnoreCase)));
            if (projectName is null)
            {
                errorCode = UploadConfigurationErrorCode.AllProjectsExist;
                return false;
            }
        }

        // Existing connections are looked for before any is created. Whether each one was found is
        // reported in the result.
        var source = FindConnection(configuration, PlatformConnectionType.Source, (int)configuration.MigrationPlatform, user.CustomerId);
        var destination = FindConnection(configuration, PlatformConnectionType.Destination, (int)configuration.MigrationPlatformImport, user.CustomerId);
        var isExistingSource = source is not null;
        var isExistingDestination = destination is not null;
        try
        {
            // A missing connection is created from the configuration's settings under the trimmed
            // batch name. An UnsupportedConnectionTypeException from either creation makes the
            // upload InvalidConfiguration.
            source ??= CreateConnection(configurationName.Trim(), PlatformConnectionType.Source, (int)configuration.MigrationPlatform, configuration);
            destination ??= CreateConnection(configurationName.Trim(), PlatformConnectionType.Destination, (int)configuration.MigrationPlatformImport, configuration);
        }
        catch (UnsupportedConnectionTypeException)
        {
            errorCode = UploadConfigurationErrorCode.InvalidConfiguration;
            return false;
        }

        // A null here comes from CreateConnection: either no free name was left, or the created
        // connection could not be read back. No error code is set in this case.
        if (source is null || destination is null)
        {
            return false;
        }

        ProjectEntry? project;
        if (createNewProject)
        {
            project = new ProjectEntry { Id = Guid.NewGuid(), CustomerId = user.CustomerId, Domain = projectName!, CreatedOn = DateTime.UtcNow, CreatedBy = user.UserId };
            _projectRepository.Insert(project);
        }
        else
        {
            // The batch goes into the first unarchived project whose domain licence matches the
            // destination connection's domain, ignoring case. Licence info is fetched project by
            // project until one matches.
            project = projects.FirstOrDefault(p => !p.IsArchived && string.Equals(_licenseManager.GetLicenseInfo(p.Id, false).Value?.DomainLicense?.Domain,
                destination.Domain, StringComparison.OrdinalIgnoreCase));
            if (project is null)
            {
                errorCode = UploadConfigurationErrorCode.NoProjectHasLicensing;
                return false;
            }
        }

        // An existing source-destination pair of the project is reused. Otherwise a pair is
        // inserted and read back, because its id is needed for the result.
        var pair = _projectConnectionRepository.GetProjectConnectionsByProjectId(project.Id)
            .FirstOrDefault(p => p.SourceConnectionId == source.Id && p.DestinationConnectionId == destination.Id);
        if (pair is null)
        {
            _projectConnectionRepository.Insert(new ProjectConnectionEntry
            {
                ProjectId = project.Id, SourceConnectionId = source.Id, DestinationConnectionId = destination.Id, CreatedOn = DateTime.UtcNow, CreatedBy = user.UserId
            });
            pair = _projectConnectionRepository.GetProjectConnectionsByProjectId(project.Id)
                .First(p => p.SourceConnectionId == source.Id && p.DestinationConnectionId == destination.Id);
        }

        // The batch's items are its MigrationItems rows, as for a batch made in the portal.
        var items = configuration.UserConfigurations;
        // The list is cleared before serializing, so the stored XML carries no items. The saved
        // list is added through IUserManager after the batch row exists, each item under the new
        // batch id.
        configuration.UserConfigurations = [];
        var configurationId = Guid.NewGuid();
        // SerializeConfiguration sets ApplicationName again from the same id, so the two always
        // agree.
        configuration.ApplicationName = configurationId.ToString();
        configuration.ConfigurationName = configurationName;
        // The batch's stores are on this server, as for a batch made in the portal.
        configuration.SqlConnectionString = _connectionFactory.ConnectionString;
        configuration.DatabaseProvider = _connectionFactory.DatabaseProvider;
        configuration.MultiServerMigration = true;
        _configurationRepository.Insert(new ConfigurationEntry
        {
            Id = configurationId,
            ProjectId = project.Id,
            Name = configurationName,
            Description = string.Empty,
            Configuration = ConfigurationUtils.SerializeConfiguration(configuration, configurationId),
            SourceConnectionId = source.Id,
            DestinationConnectionId = destination.Id,
            Status = "Ready"
        }, user.UserId);
        foreach (var item in items)
        {
            _userManager.Add(item, configurationId);
        }

        // An upload always sends the caller straight to the batch screen.
        result = new UploadConfigurationResult
        {
            ProjectId = project.Id,
            ConfigurationId = configurationId,
            SourceConnectionId = source.Id,
            DestinationConnectionId = destination.Id,
            ProjectConnectionId = pair.Id,
            GoDirectlyToBatchScreen = true,
            IsExistingSourceConnection = isExistingSource,
            IsExistingDestinationConnection = isExistingDestination
        };
        return true;
    }

    // The name, or the first "name (n)" that is not taken; null when every one is.
    private static string? FreeName(string name, Func<string, bool> isTaken)
    {
        // Candidates are tried lazily in order: the name itself when n is 0, then "(1)" to "(99)",
        // 100 names in all. isTaken runs only until the first free candidate is found.
        return Enumerable.Range(0, MaxNameNumber + 1)
            .Select(n => n == 0 ? name : $"{name} ({n})")
            .FirstOrDefault(candidate => !isTaken(candidate));
    }

    // A connection of the customer made from the configuration's settings of the side, under the
    // first free name.
    private PlatformConnectionEntry? CreateConnection(string name, PlatformConnectionType side, int platform, Configuration configuration)
    {
        // Names clash only within the same side, ignoring case. A source and a destination may
        // therefore share "Acme", while a second source becomes "Acme (1)".
        var taken = _platformConnectionRepository.GetByCustomerId(_userInfoProvider.CurrentUser.CustomerId)
            .Where(c => c.ConnectionType == side).Select(c => c.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var free = FreeName(name, taken.Contains);
        // The created connection is read back by its id, so the caller gets the stored entry.
        return free == null ? null : _platformConnectionRepository.GetById(_platformConnectionCreator.Create(free, side, platform, configuration).Id);
    }

    // The customer's connection of the side and platform whose settings, written into a batch's
    // configuration, are the configuration's own.
    private PlatformConnectionEntry? FindConnection(Configuration configuration, PlatformConnectionType side, int platform, Guid customerId)
    {
        // Settings are read and decrypted for each connection of the side and platform in turn,
        // until the first one that matches.
        return _platformConnectionRepository.GetByCustomerId(customerId)
            .Where(c => c.ConnectionType == side && c.Platform == platform)
            .FirstOrDefault(c => ReadSettings(c.Id) is { } details && MatchesConfiguration(configuration, details, side));
    }

    private ConnectionsDetailsBase? ReadSettings(int connectionId)
    {
        // The stored type name is resolved within ConnectionsDetailsBase's own assembly and
        // namespace. An unknown type name or empty settings make this connection a non-match
        // rather than an error.
        var typeName = _platformConnectionRepository.GetSettingsType(connectionId);
        var settings = _platformConnectionRepository.GetSettings(connectionId);
        var type = typeName == null ? null : typeof(ConnectionsDetailsBase).Assembly.GetType($"{typeof(ConnectionsDetailsBase).Namespace}.{typeName}");
        return type == null || string.IsNullOrEmpty(settings) ? null : (ConnectionsDetailsBase?)JsonSerializer.Deserialize(_connectionEncryption.Decrypt(settings), type);
    }

    private static bool MatchesConfiguration(Configuration configuration, ConnectionsDetailsBase details, PlatformConnectionType side)
    {
        // The connection's settings are written into a fresh Configuration by
        // ConnectionConfigMapHelper. Each property mapped for this side is then compared with the
        // uploaded one.
        var expected = new Configuration();
        ConnectionConfigMapHelper.Apply(expected, details, side);
        // Class-typed properties other than string always count as equal, so only value types and
        // strings must match by Equals. A connection with no mapped properties for the side
        // matches any configuration.
        return details.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .SelectMany(p => p.GetCustomAttributes<ConnectionConfigMapAttribute>().Where(a => a.PlatformConnectionType == side))
            .Select(a => typeof(Configuration).GetProperty(a.PropertyName)!)
            .All(p => Equals(p.GetValue(expected), p.GetValue(configuration)) || p.PropertyType.IsClass && p.PropertyType != typeof(string));
    }
}
