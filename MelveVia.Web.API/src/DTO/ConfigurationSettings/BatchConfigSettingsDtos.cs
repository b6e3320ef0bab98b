/*
 * Groups a batch's settings into four sections, each with a matching name-keyed metadata
 * dictionary.
 */
namespace MelveVia.Web.API.DTO.ConfigurationSettings;

public class BatchConfigSettingsDto
{
    public GeneralSettingsDto General { get; set; } = new();

    public GeneralAdvancedSettingsDto GeneralAdvanced { get; set; } = new();

    /// <summary>
    /// Typed as object so any section DTO fits. System.Text.Json writes the runtime type's members,
    /// and the default plain object serializes as {}.
    /// </summary>
    public object SourceAdvanced { get; set; } = new ();

    public object DestinationAdvanced { get; set; } = new ();
}

public class BatchConfigSettingsWithMetadataDto
{
    public Dictionary<string, SettingWithMetadata> GeneralMetadata { get; set; } = new();

    public Dictionary<string, SettingWithMetadata> SourceAdvMetadata { get; set; } = new();

    public Dictionary<string, SettingWithMetadata> DestinationAdvMetadata { get; set; } = new();

    public Dictionary<string, SettingWithMetadata> GeneralAdvMetadata { get; set; } = new();
}
