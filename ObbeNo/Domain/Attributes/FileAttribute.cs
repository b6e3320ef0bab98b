using ObbeNo.Common.Enums;

namespace ObbeNo.Domain.Attributes;

/// <summary>
/// Marks a setting that holds the path of an uploaded file: the file is kept with the batch under
/// <see cref="Name"/>, for the settings of <see cref="SettingsType"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
public class FileAttribute : Attribute
{
    public FileAttribute(string name, SettingsType settingsType, string descriptionKey, bool ignoreProcessingInUpdateAdvSettings)
    {
        Name = name;
        SettingsType = settingsType;
        DescriptionKey = descriptionKey;
        IgnoreProcessingInUpdateAdvSettings = ignoreProcessingInUpdateAdvSettings;
    }

    public string Name { get; }

    public SettingsType SettingsType { get; }

    public string DescriptionKey { get; }

    /// <summary>
    /// Whether saving the advanced settings leaves this file alone.
    /// </summary>
    public bool IgnoreProcessingInUpdateAdvSettings { get; }
}
