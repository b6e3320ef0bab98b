namespace ObbeNo.Domain.Attributes;

/// <summary>
/// Names the property of the engine's Configuration that a settings model property reads and
/// writes, where the two names differ.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ConfigurationPropertyAttribute : Attribute
{
    public ConfigurationPropertyAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
}
