/*
 * Builds the metadata the UI needs to render configuration settings, by reflecting over a settings
 * DTO and the domain settings class it maps to. GenerateSettings walks each public property of the
 * DTO and uses its mapping attribute to find the matching domain property. It reads the label,
 * description, section, range, regex and required flag from the domain property. It reads the
 * dropdown source and secret marker from the DTO property itself. The section key is turned into a
 * localized category label through a per-platform key path. SettingsValidatorUtil offers separate
 * static lookups of regex and range attributes by type and property name.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.Common;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.ConfigurationSettings;
using ObbeNo.Common.Enums;
using ObbeNo.Common.Extensions;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization;
using ObbeNo.Localization.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace MelveVia.Web.API.Helpers.ConfigSettings;

/// <summary>
/// Keeps no per-call state, so one instance can serve many GenerateSettings calls; the only
/// dependency is the localization provider used to turn attribute keys into display text.
/// </summary>
public class SettingsMetadataResolver : ISettingsMetadataResolver
{
    private readonly ILocalizationProvider _localizationProvider;
    public SettingsMetadataResolver(ILocalizationProvider localizationProvider)
    {
        _localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
    }

    /// <summary>
    /// Возвращает значение по умолчанию для типа свойства.
    /// </summary>
    /// <param name="type">Тип свойства для которого нужно вернуть значение по умолчанию</param>
    /// <returns>Значение по умолчанию для указанного типа (пустая строка для string, 0 для числовых типов и т.п.)</returns>
    public static object GetTypeDefault(Type type)
    {
        // Unwraps Nullable<T>, so int? yields 0 rather than null; this keeps DefaultValue
        // populated for optional numeric and boolean settings.
        var underlying = Nullable.GetUnderlyingType(type) ?? type;

        if (underlying == typeof(string))
            return string.Empty;
        if (underlying == typeof(int))
            return 0;
        if (underlying == typeof(long))
            return 0L;
        if (underlying == typeof(double))
            return 0.0;
        if (underlying == typeof(float))
            return 0f;
        if (underlying == typeof(bool))
            return false;
        // Enums and any other value type get their zero value from the parameterless constructor.
        // For an enum that is the member with numeric value 0, or just 0 if no member has it.
        if (underlying.IsEnum)
            return Activator.CreateInstance(underlying)!;
        if (underlying.IsValueType)
            return Activator.CreateInstance(underlying)!;

        // Reference types other than string, such as lists or nested objects, have no default here
        // and yield null.
        return null!;
    }

    /// <summary>
    /// Returns one entry per non-null public instance property of data, keyed by the property name
    /// passed through ToCamelCase. defaultData is read with the same PropertyInfo objects, so it is
    /// expected to be an instance of data's type. source is used only when settingsType is Source
    /// and destination only when it is Destination.
    /// </summary>
    public Dictionary<string, SettingWithMetadata> GenerateSettings(object data, object defaultData, SettingsType settingsType, MigrationPlatformExport source, MigrationPlatformImport destination)
    {
        var metaObject = new Dictionary<string, SettingWithMetadata>();

        // The class-level mapping attribute is mandatory because the section and localization
        // attributes live on the domain class, not on the DTO.
        var mapAttr = data.GetType().GetCustomAttribute<DomainSettingsMapAttribute>();
        if (mapAttr?.DomainModelType == null)
            throw new InvalidOperationException(
                $"Missing DomainSettingsMapAttribute on {data.GetType()}. " +
                $"Annotate the DTO class with [DomainSettingsMap(typeof(YourDomainSettingsClass))] so the renderer can resolve [SettingsSection] and [Localization].");
        var domainSettingsType = mapAttr.DomainModelType;

        foreach (PropertyInfo propertyInfo in data.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            var propertyValue = propertyInfo.GetValue(data);
            // Null-valued properties are skipped entirely, so the result has no key for them
            // rather than an entry with a null value.
            if (propertyValue == null)
                continue;

            // Each remaining DTO property must carry its own mapping attribute naming a property
            // on the domain type. A missing attribute or an unknown name throws
            // InvalidOperationException and aborts the whole call.
            var propertyName = propertyInfo.GetCustomAttribute<DomainSettingsMapAttribute>()?.DomainPropertyName
                ?? throw new InvalidOperationException();
            var mappedProperty = domainSettingsType.GetProperty(propertyName) ?? throw new InvalidOperationException();

            // Falls back to the type default when the default object holds null, e.g. a null
            // string default becomes an empty string.
            object defaultValue = propertyInfo.GetValue(defaultData) ?? GetTypeDefault(propertyInfo.PropertyType);

            var localizationAttribute = mappedProperty.GetCustomAttribute<LocalizationAttribute>();
            if (localizationAttribute == null)
                throw new AttributeNotFoundException("Localization attribute is required to generate setting metadata.", mappedProperty.Name);
            string label = _localizationProvider.Get(localizationAttribute.NameKey);
            string desc = _localizationProvider.Get(localizationAttribute.DescriptionKey);

            var sectionAttributes = mappedProperty.GetCustomAttributes<SettingsSectionAttribute>().Cast<SettingsSectionAttribute>().ToList();
            SettingsSectionAttribute? sectionAttribute = null;

            // A domain property may belong to different sections per platform. Only when it has
            // several section attributes is the one matching the current source or destination
            // looked for. Preset and Special settings never match and take the first one.
            if (sectionAttributes.Count > 1)
            {
                if (settingsType == SettingsType.Source)
                {
                    sectionAttribute = sectionAttributes.FirstOrDefault(x => x.Source.HasValue && x.Source.Value == source);
                }
                else if (settingsType == SettingsType.Destination)
                {
                    sectionAttribute = sectionAttributes.FirstOrDefault(x => x.Destination.HasValue && x.Destination.Value == destination);
                }
            }

            // Covers a single attribute, no platform match, and the Preset and Special cases. A
            // property with no section attribute at all throws below.
            if (sectionAttribute == null)
            {
                sectionAttribute = sectionAttributes.FirstOrDefault();
            }

            if (sectionAttribute == null)
            {
                throw new AttributeNotFoundException("Section attribute is required to generate setting metadata.", mappedProperty.Name);
            }

            string sectionKey = sectionAttribute.SectionName;
            string baseCategoryLabelKey = GetCategoryLabelKey(settingsType, source, destination, sectionKey);
            string categoryLabel = _localizationProvider.Get(baseCategoryLabelKey);

            // Range, regex and required flag come from the domain property. Dropdown options and
            // the secret marker come from the DTO property.
            var (rangeMin, rangeMax) = GetRangeBounds(mappedProperty);

            List<DropdownItemDto>? dropdownItems = null;

            // An enum value always produces its own list of members, and any
            // DropdownOptionsAttribute on that property is then ignored.
            if (propertyValue is Enum enumValue)
            {
                dropdownItems = GetEnumDropdownItems(enumValue);
            }
            else
            {
                var dropdownAttr = propertyInfo.GetCustomAttribute<DropdownOptionsAttribute>();
                if (dropdownAttr != null)
                {
                    dropdownItems = GetDropdownItems(dropdownAttr.DropdownOptionsType);
                }
            }

            // Secret settings never send their stored value or default to the client. IsSecretSet
            // only reports whether a non-blank string is stored, so the UI can show it as set
            // without revealing it.
            bool isSecret = propertyInfo.GetCustomAttribute<WriteOnlySecretAttribute>() is not null;

            metaObject[propertyInfo.Name.ToCamelCase()] = new SettingWithMetadata
            {
                Label = label,
                Desc = desc,
                Category = sectionKey,
                CategoryLabel = categoryLabel,
                Value = isSecret ? string.Empty : propertyValue,
                DefaultValue = isSecret ? string.Empty : defaultValue,
                DropdownItems = dropdownItems,
                RegularExpression = GetRegexPattern(mappedProperty),
                MinValue = rangeMin,
                MaxValue = rangeMax,
                IsRequired = IsRequiredProperty(mappedProperty),
                IsWriteOnlySecret = isSecret,
                IsSecretSet = isSecret && propertyValue is string s && !string.IsNullOrWhiteSpace(s),
            };
        }

        return metaObject;
    }

    /// <summary>
    /// Builds the localization key for a section's category label. For Source with IMAP and section
    /// "Connection" the result is "Tabs.Categories.Category.Source.Categories.IMAP.Connection". A
    /// platform value not listed keeps sectionKeyPart equal to sectionKey, giving
    /// "Tabs.Categories.Connection".
    /// </summary>
    private string GetCategoryLabelKey(SettingsType settingsType, MigrationPlatformExport source, MigrationPlatformImport destination, string sectionKey)
    {
        string sectionKeyPart = sectionKey;
        switch (settingsType)
        {
            case SettingsType.Source:
                switch (source)
                {
                    case MigrationPlatformExport.A1:
                        sectionKeyPart = $"Category.Source.Categories.A1.{sectionKey}";
                        break;
                    case MigrationPlatformExport.MS2010:
                        sectionKeyPart = $"Category.Source.Categories.MS2010.{sectionKey}";
                        break;
                    case MigrationPlatformExport.Kerio8:
                    // These source platforms share the Kerio key path under the Destination
                    // category branch.
                    case MigrationPlatformExport.KerioV6:
                    case MigrationPlatformExport.KerioV7:
                    case MigrationPlatformExport.Kerio:
                    case MigrationPlatformExport.MailenableEnterprise:
                    case MigrationPlatformExport.MdaemonPro13:
                    case MigrationPlatformExport.MdaemonPro14:
                    case MigrationPlatformExport.MdaemonPro15:
                    case MigrationPlatformExport.MdaemonPro161:
                    case MigrationPlatformExport.MdaemonPro162:
                        sectionKeyPart = $"Category.Destination.Categories.Kerio.{sectionKey}";
                        break;
                    case MigrationPlatformExport.Office365:
                    case MigrationPlatformExport.Office365Hybrid:
                    case MigrationPlatformExport.NoFolder:
                        sectionKeyPart = $"Category.Source.Categories.Office365.{sectionKey}";
                        break;
                    case MigrationPlatformExport.VCloudRecall:
                        // This key and the GoogleWorkspace key below end with an extra segment
                        // (".Label" and ".Title") after the section name, unlike the other
                        // platforms.
                        sectionKeyPart = $"Category.Source.Categories.VCloudRecall.{sectionKey}.Label";
                        break;
                    case MigrationPlatformExport.Protinus:
                        sectionKeyPart = $"Category.Destination.Categories.Protinus.{sectionKey}";
                        break;
                    case MigrationPlatformExport.ExportExchangePST:
                        sectionKeyPart = $"Category.Source.Categories.ExportExchangePST.{sectionKey}";
                        break;
                    case MigrationPlatformExport.IMAP:
                        sectionKeyPart = $"Category.Source.Categories.IMAP.{sectionKey}";
                        break;
                    case MigrationPlatformExport.MS2013:
                        sectionKeyPart = $"Category.Source.Categories.MS2013.{sectionKey}";
                        break;
                    case MigrationPlatformExport.GoogleWorkspace:
                        sectionKeyPart = $"Category.Source.Categories.GoogleWorkSpace.{sectionKey}.Title";
                        break;
                    case MigrationPlatformExport.GroupWise:
                        sectionKeyPart = $"Category.Source.Categories.GroupWise.{sectionKey}";
                        break;
                    case MigrationPlatformExport.DataHosting:
                        sectionKeyPart = $"Category.Source.Categories.DataHostingData.{sectionKey}";
                        break;
                    case MigrationPlatformExport.ImapSourcePot:
                        sectionKeyPart = $"Category.Source.Categories.ImapSourcePot.{sectionKey}";
                        break;
                    case MigrationPlatformExport.Common:
                        sectionKeyPart = $"Category.Source.Categories.Common.{sectionKey}";
                        break;
                }
                break;
            case SettingsType.Destination:
                switch (destination)
                {
                    case MigrationPlatformImport.None:
                    case MigrationPlatformImport.A1:
                        sectionKeyPart = $"Category.Destination.Categories.None.{sectionKey}";
                        break;
                    case MigrationPlatformImport.VCloud:
                        sectionKeyPart = $"Category.Destination.Categories.VCloud.{sectionKey}";
                        break;
                    case MigrationPlatformImport.Kerio8:
                    case MigrationPlatformImport.KerioV6:
                    case MigrationPlatformImport.Kerio:
                    case MigrationPlatformImport.MailEnable:
                        sectionKeyPart = $"Category.Destination.Categories.Kerio.{sectionKey}";
                        break;
                    case MigrationPlatformImport.Protinus:
                        sectionKeyPart = $"Category.Destination.Categories.Protinus.{sectionKey}";
                        break;
                    case MigrationPlatformImport.MS2003:
                    case MigrationPlatformImport.EWS:
                        sectionKeyPart = $"Category.Destination.Categories.Kerio.{sectionKey}";
                        break;
                    case MigrationPlatformImport.VCloudRecall:
                        sectionKeyPart = $"Category.Destination.Categories.VCloudRecall.{sectionKey}";
                        break;
                }
                break;
            // Presets and specials ignore both platform arguments and use a flat path per section.
            case SettingsType.Preset:
                sectionKeyPart = $"Category.Presets.{sectionKey}";
                break;
            case SettingsType.Special:
                sectionKeyPart = $"Category.Specials.{sectionKey}";
                break;
        }

        return $"Tabs.Categories.{sectionKeyPart}";
    }

    /// <summary>
    /// Lists every member of the value's enum type, not just the current value. Value is the member
    /// name and Text is its DescriptionAttribute text when present, otherwise the name too.
    /// </summary>
    private List<DropdownItemDto>? GetEnumDropdownItems(Enum enumValue)
    {
        if (enumValue == null)
            return null;

        Type type = enumValue.GetType();
        var items = new List<DropdownItemDto>();

        var values = Enum.GetValues(type);
        foreach (var value in values)
        {
            var name = value.ToString();
            if (string.IsNullOrEmpty(name))
                continue;

            // Looks up the public static field named after the member, since the Description
            // attribute is attached to that field.
            var field = type.GetField(name);
            if (field == null)
                continue;

            var descAttr = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
            var text = descAttr?.Description ?? name;

            items.Add(new DropdownItemDto() { Text = text, Value = value.ToString()! });
        }

        return items;
    }

    /// <summary>
    /// Only the two time zone option types are known here; any other DropdownOptionsType returns
    /// null, so the setting is sent without dropdown items.
    /// </summary>
    private List<DropdownItemDto>? GetDropdownItems(DropdownOptionsType dropdownOptionsType)
    {
        List<DropdownItemDto>? dropdownItems = null;

        switch (dropdownOptionsType)
        {
            case DropdownOptionsType.GoogleTimeZone:
                // Olson zone IDs are used as both value and text, in the order
                // TimeZoneUtil.GetSortedOlsonTimeZones returns them.
                dropdownItems = TimeZoneUtil.GetSortedOlsonTimeZones()
                    .Select(item => new DropdownItemDto() { Value = item, Text = item })
                    .ToList();
                break;
            case DropdownOptionsType.WindowsTz:
                // Each WindowsMap entry's key becomes the stored value and its value the displayed
                // text.
                dropdownItems = TimeZoneUtil.WindowsMap
                    .Select(item => new DropdownItemDto() { Value = item.Key, Text = item.Value })
                    .ToList();
                break;
        }

        return dropdownItems;
    }

    /// <summary>
    /// Only the presence of RequiredAttribute counts; its AllowEmptyStrings setting is not
    /// consulted.
    /// </summary>
    internal static bool IsRequiredProperty(PropertyInfo propertyInfo)
    {
        RequiredAttribute? requiredAttrStronglyTyped = propertyInfo.GetCustomAttribute<RequiredAttribute>();
        if (requiredAttrStronglyTyped != null)
            return true;

        return false;
    }

    internal static string? GetRegexPattern(PropertyInfo propertyInfo)
    {
        return propertyInfo.GetCustomAttribute<RegularExpressionAttribute>()?.Pattern;
    }

    /// <summary>
    /// Each bound is parsed on its own, so [Range(1.5, 10)] gives (null, 10) and a missing
    /// attribute gives (null, null). Both bounds are converted with ToString before parsing, so a
    /// double bound such as 10.0 still parses as 10.
    /// </summary>
    internal static (int? min, int? max) GetRangeBounds(PropertyInfo propertyInfo)
    {
        RangeAttribute? rangeAttr = propertyInfo.GetCustomAttribute<RangeAttribute>();
        if (rangeAttr == null)
            return (null, null);

        int? min = int.TryParse(rangeAttr.Minimum.ToString(), out int minVal) ? minVal : null;
        int? max = int.TryParse(rangeAttr.Maximum.ToString(), out int maxVal) ? maxVal : null;
        return (min, max);
    }
}

public static class SettingsValidatorUtil
{
    /// <summary>
    /// Returns regex pattern: from a RegularExpressionAttribute.
    /// </summary>
    /// <param name="type">Model type</param>
    /// <param name="propertyName">Name of the property</param>
    /// <returns>Returns a string pattern, or null if not found.</returns>
    public static string? ReadRegularExpressionPattern(Type type, string propertyName)
    {
        var property = type.GetProperty(propertyName);
        // Reads only attributes declared directly on the property (inherit false). A missing
        // property or attribute yields null rather than throwing.
        var regexAttr = property?.GetCustomAttributes(typeof(RegularExpressionAttribute), false)
            .Cast<RegularExpressionAttribute>().FirstOrDefault();
        return regexAttr?.Pattern;
    }

    /// <summary>
    /// Returns range values: from a RangeAttribute.
    /// </summary>
    /// <param name="type">Model type</param>
    /// <param name="propertyName">Name of the property</param>
    /// <returns>Returns a tuple of (min, max) range values, or (0, int.MaxValue) if not found.</returns>
    public static (int min, int max) ReadRangeValues(Type type, string propertyName)
    {
        var property = type.GetProperty(propertyName);
        var rangeAttr = property?.GetCustomAttributes(typeof(RangeAttribute), false)
            .Cast<RangeAttribute>().FirstOrDefault();

        // Both bounds must parse as integers; if either fails, or the property or attribute is
        // missing, the fallback (0, int.MaxValue) is returned. For example, [Range(1, 100)] gives
        // (1, 100), while [Range(0.5, 100)] gives the fallback.
        if (rangeAttr != null && int.TryParse(rangeAttr.Minimum.ToString(), out int min) &&
            int.TryParse(rangeAttr.Maximum.ToString(), out int max))
        {
            return (min, max);
        }

        return (0, int.MaxValue);
    }
}
