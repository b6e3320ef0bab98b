namespace MelveVia.Migrate.Migration.Core
{
    using MelveVia.Grpc.Common.Models;
    using MelveVia.Grpc.Common.Models.Enums;

    /// <summary>
    /// Environment scan "Settings" layout to display environment scan results for lotus notes.
    /// </summary>
    public class NotesSettingAttribute : ConfigurationAttribute
    {
        /// <summary>
        /// Empty marker. All of its behaviour comes from ConfigurationAttribute.
        /// </summary>
        public NotesSettingAttribute()
        {
        }
    }
}
