/*
 * Stores service settings in a repository keyed by name, one JSON document per name. Each public
 * getter or setter maps to a document name. Saving serializes with System.Text.Json; reading
 * deserializes and wraps the result. A missing or empty document yields null.
 */
using System.Text.Json;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.Domain.Settings;

/// <summary>
/// Keeps the settings as JSON documents: "primary", "secondary" (the secondaries' defaults) and
/// "secondary/&lt;machine&gt;" (one machine's own; machine names compare without case).
/// </summary>
public class ServiceSettingsManager : IServiceSettingsManager
{
    private const string PrimaryName = "primary";
    private const string SecondaryDefaultName = "secondary";
    /// <summary>
    /// Every machine's document starts with this prefix, so deleting by it removes them all while
    /// the defaults document "secondary", which has no slash, stays.
    /// </summary>
    private const string SecondaryPrefix = "secondary/";

    private readonly IServiceSettingsRepository _repository;

    public ServiceSettingsManager(IServiceSettingsRepository repository)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
    }

    public ServiceSettings<PrimaryServiceSettings>? GetPrimarySettings() => Get<PrimaryServiceSettings>(PrimaryName);

    public ServiceSettings<SecondaryServiceSettings>? GetSecondaryDefaultSettings() => Get<SecondaryServiceSettings>(SecondaryDefaultName);

    public ServiceSettings<SecondaryServiceSettings>? GetSecondarySettings(string machineName) => Get<SecondaryServiceSettings>(GetMachineName(machineName));

    public void InsertOrUpdatePrimarySettings(PrimaryServiceSettings settings) => Save(PrimaryName, settings);

    public void InsertOrUpdateSecondaryDefaultSettings(SecondaryServiceSettings settings) => Save(SecondaryDefaultName, settings);

    public void InsertOrUpdateSecondarySettings(string machineName, SecondaryServiceSettings settings) => Save(GetMachineName(machineName), settings);

    public void ResetSecondaryIndividualSettings() => _repository.DeleteByPrefix(SecondaryPrefix);

    private static string GetMachineName(string machineName)
    {
        ArgumentException.ThrowIfNullOrEmpty(machineName);
        // Lowercasing makes "HOST1" and "host1" the same document "secondary/host1". A null or
        // empty name throws before the repository is called.
        return SecondaryPrefix + machineName.ToLowerInvariant();
    }

    private ServiceSettings<T>? Get<T>(string name)
        where T : SecondaryServiceSettings
    {
        var json = _repository.Get(name);
        // An empty or missing document, or JSON that is literally null, gives null rather than a
        // wrapper, whose constructor would reject a null setting.
        var settings = string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<T>(json);
        return settings == null ? null : new ServiceSettings<T>(settings);
    }

    private void Save<T>(string name, T settings)
        where T : SecondaryServiceSettings
    {
        ArgumentNullException.ThrowIfNull(settings);
        _repository.InsertOrUpdate(name, JsonSerializer.Serialize(settings));
    }
}
