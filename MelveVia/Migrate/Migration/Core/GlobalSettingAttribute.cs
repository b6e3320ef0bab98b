namespace MelveVia.Migrate.Migration.Core
{
    using MelveVia.Migrate.Common;

    /// <summary>
    /// Marks a class as holding global settings.
    /// </summary>
    public class GlobalSettingAttribute : ConfigurationAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalSettingAttribute"/> class.
        /// </summary>
        public GlobalSettingAttribute()
        {
        }
    }
}
