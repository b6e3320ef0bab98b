/*
 * Marks configuration settings for the dummy platform.
 */
namespace MelveVia.Migrate.Migration.Core;

public class DummyPlatformSettingAttribute : ConfigurationAttribute
{
    public DummyPlatformSettingAttribute()
    {
    }
}
