/*
 * Carries one setting's value together with its display text, category, default, dropdown choices,
 * numeric bounds, pattern, required flag and secret flags.
 */
using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.Extensions;
using ObbeNo.Domain.Properties;
using System.Text.Json.Serialization;
using MelveVia.Migrate.Common;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;

namespace MelveVia.Web.API.DTO.ConfigurationSettings;
public class SettingWithMetadata
{
    /// <summary>
    /// The text fields start as empty strings, while Value, DefaultValue, DropdownItems and
    /// RegularExpression start as null.
    /// </summary>
    public string Label { get; set; } = string.Empty;

    public string Desc { get; set; } = string.Empty;

    public string Category { get; set; } = string.Empty;

    public string CategoryLabel { get; set; } = string.Empty;

    /// <summary>
    /// Value and DefaultValue are typed as object, so this one shape can carry settings of any
    /// type.
    /// </summary>
    public object Value { get; set; }

    public object DefaultValue { get; set; }

    public List<DropdownItemDto> DropdownItems { get; set; }

    /// <summary>
    /// The bounds are nullable, so a setting can leave either limit unset.
    /// </summary>
    public int? MinValue { get; set; }

    public int? MaxValue { get; set; }

    public string RegularExpression { get; set; }

    public bool IsRequired { get; set; }

    public bool IsWriteOnlySecret { get; set; }

    public bool IsSecretSet { get; set; }
}
