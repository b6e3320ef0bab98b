namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// A Gmail setting attribute.
    /// </summary>
    public class GMailSettingAttribute : ConfigurationAttribute
    {
    }
}
