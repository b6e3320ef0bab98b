/*
 * Keeps one platform's connections in the repository. Each row holds the name, customer, platform,
 * side and test status, and the settings travel beside it as TDetails serialized to JSON and then
 * encrypted. A derived service names its platforms and maps request settings to TDetails. The base
 * checks a side or platform against those lists before inserting, and again before decrypting a
 * row read by id. Creation by request and by configuration both end in Insert.
 */
using System.Text.Json;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Attributes;
using ObbeNo.Common.EncryptionManager;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections.Exceptions;
using ObbeNo.Domain.Connections.Helpers;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.Utils;

namespace ObbeNo.Domain.Connections;

/// <summary>
/// Stores one platform's connections: the settings are kept as JSON of
/// <typeparamref name="TDetails"/>, encrypted, beside the connection's row. A derived service says
/// which platform stands for each side and how the request's settings become the stored ones.
/// </summary>
public abstract class PlatformConnectionServiceBase<TParams, TDetails> : IPlatformConnectionService<TParams, TDetails>, IConfigurationConnectionStore
    where TParams : IPlatformConnectionSettingsParams
    where TDetails : ConnectionsDetailsBase
{
    private readonly IPlatformConnectionRepository _platformConnectionRepository;
    private readonly IConnectionEncryption _connectionEncryption;
    private readonly IConnectionNameValidator _connectionNameValidator;
    private readonly IUserInfoProvider _userInfoProvider;

    protected PlatformConnectionServiceBase(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption,
        IConnectionNameValidator connectionNameValidator, IUserInfoProvider userInfoProvider)
    {
        _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
        _connectionEncryption = connectionEncryption ?? throw new ArgumentNullException(nameof(connectionEncryption));
        _connectionNameValidator = connectionNameValidator ?? throw new ArgumentNullException(nameof(connectionNameValidator));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
    }

    /// <summary>
    /// The source platforms of this service's connections; empty when the platform is no source.
    /// </summary>
    protected abstract IReadOnlyCollection<MigrationPlatformExport> SourcePlatforms { get; }

    /// <summary>
    /// The destination platforms of this service's connections; empty when the platform is no
    /// destination.
    /// </summary>
    protected virtual IReadOnlyCollection<MigrationPlatformImport> DestinationPlatforms => [];

    /// <summary>
    /// The stored form of the request's settings.
    /// </summary>
    protected abstract TDetails ToDetails(TParams settings);

    /// <summary>
    /// The domain shown with the connection; null where the platform has none.
    /// </summary>
    protected virtual string? GetDomain(TDetails details) => null;

    /// <summary>
    /// The platform of a connection of the type with the settings: the first of the side's
    /// platforms unless a derived service picks by the settings.
    /// </summary>
    protected virtual int SelectPlatform(PlatformConnectionType connectionType, TDetails details)
    {
        // The side decides the list: centralised logging takes the first logging-marked
        // destination, a destination takes the first destination, and any other type takes the
        // first source. First() throws on an empty list. The request path runs EnsureSupported
        // before this, and Update only reaches it for a row that Keeps accepted, so in both cases
        // the list is non-empty.
        return connectionType == PlatformConnectionType.CentralisedLogging ? (int)LoggingPlatforms.First()
            : IsDestination(connectionType) ? (int)DestinationPlatforms.First() : (int)SourcePlatforms.First();
    }

    /// <summary>
    /// The destination platforms that may keep the centralised logs (a centralised-logging connection is one of them).
    /// </summary>
    private IEnumerable<MigrationPlatformImport> LoggingPlatforms =>
        DestinationPlatforms.Where(p => AttributesHelper.ReadEnumAttribute<PlatformCentralisedLoggingAttribute>(p) != null);

    public PlatformConnectionUnencryptedEntry<TDetails> Create(string name, PlatformConnectionType connectionType, TParams settings)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(settings);

        // This is checked before mapping, so a side this platform lacks fails with
        // UnsupportedConnectionTypeException and never reaches ToDetails.
        EnsureSupported(connectionType);
        var details = ToDetails(settings);
        return Insert(name, connectionType, SelectPlatform(connectionType, details), details);
    }

    /// <summary>
    /// The caller's action changes the decrypted settings in place, and they are written back
    /// encrypted with only the domain and test status recomputed. Unlike Update, this keeps the
    /// name and platform as stored. It returns null when no row has the id.
    /// </summary>
    public PlatformConnectionUnencryptedEntry<TDetails>? UpdateSettings(int id, Action<TDetails> update)
    {
        ArgumentNullException.ThrowIfNull(update);

        var stored = Get(id);
        if (stored == null)
        {
            return null;
        }

        update(stored.Settings);
        // Get returns an unencrypted entry rather than the row, so the row is read again. The
        // null-forgiving operator relies on Get having just found it.
        var entry = _platformConnectionRepository.GetById(id)!;
        entry.Domain = GetDomain(stored.Settings);
        // New settings have not been tested yet.
        entry.TestStatus = PlatformConnectionStatus.NotRun;
        _platformConnectionRepository.Update(entry, Encrypt(stored.Settings));

        return ToUnencryptedEntry(entry, stored.Settings);
    }

    /// <summary>
    /// A platform belongs to a side only if it is in that side's list, or, for centralised logging,
    /// in the logging-marked destinations. PlatformConnectionCreator uses this to find a store, and
    /// Get uses it to refuse foreign rows.
    /// </summary>
    public bool Keeps(PlatformConnectionType connectionType, int platform) => connectionType switch
    {
        PlatformConnectionType.Source => SourcePlatforms.Any(p => (int)p == platform),
        PlatformConnectionType.Destination => DestinationPlatforms.Any(p => (int)p == platform),
        PlatformConnectionType.CentralisedLogging => LoggingPlatforms.Any(p => (int)p == platform),
        _ => false
    };

    /// <summary>
    /// Here the caller names the platform and Keeps must accept it; SelectPlatform does not choose.
    /// Activator needs a public parameterless TDetails constructor, and ConnectionConfigMapHelper
    /// fills the new instance from the configuration for that side, without ToDetails.
    /// </summary>
    public PlatformConnectionSetting Create(string name, PlatformConnectionType connectionType, int platform, Configuration configuration)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(configuration);

        if (!Keeps(connectionType, platform))
        {
            throw new UnsupportedConnectionTypeException($"{typeof(TDetails).Name} connections cannot be platform {platform} of type {connectionType}.");
        }

        var details = Activator.CreateInstance<TDetails>();
        ConnectionConfigMapHelper.Read(configuration, details, connectionType);
        return Insert(name, connectionType, platform, details);
    }

    /// <summary>
    /// The name validator is asked first, so a taken name throws DuplicateConnectionNameException
    /// before anything is written. The row gets the current user's customer, the trimmed name,
    /// NotRun and a UTC creation time. The encrypted settings are inserted with it under the
    /// TDetails type name.
    /// </summary>
    private PlatformConnectionUnencryptedEntry<TDetails> Insert(string name, PlatformConnectionType connectionType, int platform, TDetails details)
    {
        if (_connectionNameValidator.ConnectionNameExistsForCustomerAndPlatformType(name, connectionType))
        {
            throw new DuplicateConnectionNameException(name);
        }

        var entry = new PlatformConnectionEntry
        {
            CustomerId = _userInfoProvider.CurrentUser.CustomerId,
            Name = name.Trim(),
            Domain = GetDomain(details),
            Platform = platform,
            ConnectionType = connectionType,
            TestStatus = PlatformConnectionStatus.NotRun,
            CreatedOn = DateTime.UtcNow
        };
        entry.Id = _platformConnectionRepository.Insert(entry, Encrypt(details), typeof(TDetails).Name);

        return ToUnencryptedEntry(entry, details);
    }

    /// <summary>
    /// Returns null when no row has the id. It throws UnsupportedConnectionTypeException for a row
    /// of another platform, and InvalidOperationException when the settings are missing or read as
    /// null.
    /// </summary>
    public PlatformConnectionUnencryptedEntry<TDetails>? Get(int id)
    {
        var entry = _platformConnectionRepository.GetById(id);
        if (entry == null)
        {
            return null;
        }

        // This runs before decrypting, so another platform's settings are never deserialized as
        // TDetails.
        EnsureOwnPlatform(entry);
        return ToUnencryptedEntry(entry, Decrypt(_platformConnectionRepository.GetSettings(id)));
    }

    /// <summary>
    /// Replaces the name and all settings, returning null when no row has the id. The side stays as
    /// stored, while the platform is chosen again.
    /// </summary>
    public PlatformConnectionUnencryptedEntry<TDetails>? Update(int id, string name, TParams settings, IReadOnlyCollection<string> resetSecrets)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(settings);

        var stored = Get(id);
        if (stored == null)
        {
            return null;
        }

        // The check runs only when the trimmed name differs from the stored one, ignoring case.
        // For example, stored "Mail" with "mail " trims to "mail", counts as the same name and
        // skips the check, while "Mail2" must be free.
        if (!string.Equals(stored.Name, name.Trim(), StringComparison.OrdinalIgnoreCase)
            && _connectionNameValidator.ConnectionNameExistsForCustomerAndPlatformType(name, stored.ConnectionType))
        {
            throw new DuplicateConnectionNameException(name);
        }

        var details = ToDetails(settings);
        WriteOnlySecretHelper.KeepStoredSecrets(details, stored.Settings, resetSecrets);

        var entry = _platformConnectionRepository.GetById(id)!;
        entry.Name = name.Trim();
        entry.Domain = GetDomain(details);
        // The platform is chosen again because a derived SelectPlatform may pick by settings, so
        // new settings can move the connection to another platform of the same side.
        entry.Platform = SelectPlatform(entry.ConnectionType, details);
        // New settings have not been tested yet.
        entry.TestStatus = PlatformConnectionStatus.NotRun;
        _platformConnectionRepository.Update(entry, Encrypt(details));

        return ToUnencryptedEntry(entry, details);
    }

    private static bool IsDestination(PlatformConnectionType connectionType) => connectionType == PlatformConnectionType.Destination;

    private void EnsureSupported(PlatformConnectionType connectionType)
    {
        var supported = connectionType switch
        {
            PlatformConnectionType.Source => SourcePlatforms.Count > 0,
            PlatformConnectionType.Destination => DestinationPlatforms.Count > 0,
            PlatformConnectionType.CentralisedLogging => LoggingPlatforms.Any(),
            _ => false
        };

        if (!supported)
        {
            throw new UnsupportedConnectionTypeException($"{typeof(TDetails).Name} connections cannot be of type {connectionType}.");
        }
    }

    private void EnsureOwnPlatform(PlatformConnectionEntry entry)
    {
        if (!Keeps(entry.ConnectionType, entry.Platform))
        {
            throw new UnsupportedConnectionTypeException($"Connection {entry.Id} is no {typeof(TDetails).Name} connection.");
        }
    }

    /// <summary>
    /// The stored form is TDetails serialized to JSON with default options and then encrypted;
    /// Decrypt undoes the two steps in reverse order.
    /// </summary>
    private string Encrypt(TDetails details)
    {
        return _connectionEncryption.Encrypt(JsonSerializer.Serialize(details));
    }

    /// <summary>
    /// A null or empty stored value, and JSON that reads as null, both throw, so Get never returns
    /// an entry without settings.
    /// </summary>
    private TDetails Decrypt(string? settings)
    {
        if (string.IsNullOrEmpty(settings))
        {
            throw new InvalidOperationException($"The connection has no stored {typeof(TDetails).Name} settings.");
        }

        return JsonSerializer.Deserialize<TDetails>(_connectionEncryption.Decrypt(settings))
               ?? throw new InvalidOperationException($"The connection's {typeof(TDetails).Name} settings are empty.");
    }

    private static PlatformConnectionUnencryptedEntry<TDetails> ToUnencryptedEntry(PlatformConnectionEntry entry, TDetails details)
    {
        return new PlatformConnectionUnencryptedEntry<TDetails>
        {
            Id = entry.Id,
            Name = entry.Name,
            ConnectionType = entry.ConnectionType,
            Platform = entry.Platform,
            Domain = entry.Domain,
            Settings = details
        };
    }
}
