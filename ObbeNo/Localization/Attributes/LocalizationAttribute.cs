namespace ObbeNo.Localization.Attributes;

/// <summary>
/// The localization keys of a setting's label and description.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class LocalizationAttribute : Attribute
{
    public LocalizationAttribute(string nameKey)
        : this(nameKey, null)
    {
    }

    public LocalizationAttribute(string nameKey, string descriptionKey)
    {
        NameKey = nameKey;
        DescriptionKey = descriptionKey;
    }

    public string NameKey { get; }

    public string DescriptionKey { get; }
}
