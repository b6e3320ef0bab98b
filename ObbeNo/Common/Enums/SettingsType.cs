namespace ObbeNo.Common.Enums;

/// <summary>
/// A group of a batch's settings (general, general advanced, source, destination, presets,
/// special), and the kinds of file a setting can hold (text, image).
/// </summary>
public enum SettingsType
{
    General,
    GeneralAdvanced,
    Source,
    Destination,
    Preset,
    Special,
    Text,
    Image
}
