namespace MelveVia.Migrate.Migration.Core.Attributes;

[AttributeUsage(AttributeTargets.Field)]
public class PlatformIconAttribute : Attribute
{
    private string _iconUrl;

    public PlatformIconAttribute(string iconUrl)
    {
        // Icon URL must not be null; an empty string is accepted.
        IconUrl = iconUrl ?? throw new ArgumentNullException("iconUrl");
    }

    public string IconUrl
    {
        get => _iconUrl;
        set => _iconUrl = value;
    }
}
