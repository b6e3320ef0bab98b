/*
 * Loads a batch's stored Configuration and maps it onto settings models by reflection.
 * GetConfiguration and GetConfigurationData return null for an unknown batch. GetConfigurationData
 * keeps the batch's name with a null Configuration when the stored text is empty. Every save loads
 * the whole stored configuration, sets the named properties with values converted by
 * ConnectionConfigMapHelper, and writes the whole XML back under the current user. Each save is
 * therefore a read-modify-write of the full configuration.
 */
using System.Reflection;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.Interfaces;

namespace ObbeNo.Domain.ConfigurationManagment;

/// <summary>
/// Keeps batches' configurations in the Configurations table (ConfigurationUtils gives their
/// stored form). A settings model reads and writes the Configuration properties of its own names,
/// or those that ConfigurationPropertyAttribute names; its properties without a Configuration
/// counterpart are left out.
/// </summary>
public class ConfigurationProvider : IConfigurationProvider
{
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IUserInfoProvider _userInfoProvider;

    public ConfigurationProvider(IConfigurationRepository configurationRepository, IUserInfoProvider userInfoProvider)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
    }

    public Configuration? GetConfiguration(Guid configurationId, bool slaveSide = false)
    {
        // This gives null both for an unknown batch and for a batch whose stored configuration
        // text is empty.
        return GetConfigurationData(configurationId, slaveSide)?.Configuration;
    }

    public ConfigurationData? GetConfigurationData(Guid configurationId, bool slaveSide = false)
    {
        var entry = _configurationRepository.GetById(configurationId);
        if (entry == null)
        {
            return null;
        }

        // slaveSide is passed unchanged to the deserializer.
        return new ConfigurationData
        {
            Name = entry.Name,
            Configuration = string.IsNullOrEmpty(entry.Configuration)
                ? null
                : ConfigurationUtils.DeserializeConfiguration(entry.Configuration, configurationId, slaveSide)
        };
    }

    public TSettings GetConfiguration<TSettings>(Configuration configuration) where TSettings : class
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // TSettings needs a public parameterless constructor. A model property that no
        // Configuration property matches keeps its initial value.
        var settings = Activator.CreateInstance<TSettings>();
        foreach (var (property, configurationProperty) in GetMappedProperties(typeof(TSettings)))
        {
            property.SetValue(settings, ConnectionConfigMapHelper.Convert(configurationProperty.GetValue(configuration), property.PropertyType));
        }

        return settings;
    }

    public void SaveProperty(object? value, string propertyName, Guid configurationId)
    {
        // A single value is wrapped in a one-entry dictionary, so it takes the same
        // load-change-store path as a multi-property save.
        SaveProperties(new Dictionary<string, object?> { [propertyName] = value }, configurationId);
    }

    public void SaveProperties(IReadOnlyDictionary<string, object?> properties, Guid configurationId)
    {
        ArgumentNullException.ThrowIfNull(properties);

        // Here an unknown batch, or one with no stored configuration text, throws instead of
        // returning null.
        var configuration = GetConfiguration(configurationId)
                            ?? throw new InvalidOperationException($"Configuration {configurationId} was not found.");
        foreach (var (name, value) in properties)
        {
            // Keys are Configuration property names, matched case-sensitively, not settings-model
            // names. An unknown key, or a failed conversion, throws before the repository update,
            // so the stored configuration is left unchanged.
            var property = typeof(Configuration).GetProperty(name, BindingFlags.Public | BindingFlags.Instance)
                           ?? throw new InvalidOperationException($"Configuration has no property {name}.");
            property.SetValue(configuration, ConnectionConfigMapHelper.Convert(value, property.PropertyType));
        }

        _configurationRepository.UpdateConfigurationData(configurationId, ConfigurationUtils.SerializeConfiguration(configuration, configurationId), _userInfoProvider.CurrentUser.UserId);
    }

    /// <summary>
    /// The settings model's properties with the Configuration property each one stands for.
    /// </summary>
    public static IEnumerable<(PropertyInfo Property, PropertyInfo ConfigurationProperty)> GetMappedProperties(Type settingsType)
    {
        // Read-only model properties are skipped. A pair is returned only when the Configuration
        // property can be both read and written, so values can be copied in either direction. For
        // example, a property marked with ConfigurationPropertyAttribute naming X pairs with
        // Configuration.X; without the attribute, its own name is looked up.
        foreach (var property in settingsType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
        {
            var name = property.GetCustomAttribute<ConfigurationPropertyAttribute>()?.Name ?? property.Name;
            var configurationProperty = typeof(Configuration).GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (configurationProperty is { CanRead: true, CanWrite: true })
            {
                yield return (property, configurationProperty);
            }
        }
    }
}
