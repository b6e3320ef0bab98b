/*
 * Attaches an icon string to a field. The constructor rejects null with ArgumentNullException, but
 * the setter accepts any value afterwards.
 */
namespace MelveVia.Migrate.Migration.Core.Attributes;

[AttributeUsage(AttributeTargets.Field)]
public class PlatformIconAttribute : Attribute
{
    private string _iconUrl;

    public PlatformIconAttribute(string iconString)
    {
        IconUrl = iconString ?? throw new ArgumentNullException("iconString");
    }

    public string IconUrl
    {
        get => _iconUrl;
        set => _iconUrl = value;
    }
}
