/*
 * Pairs export and import platforms with batch settings. Settings starts constructed, while both
 * platform enums hold their default value until set.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO.ConfigurationSettings;

namespace MelveVia.Web.API.DTO.Response
{
    public class GetDefaultBatchConfigSettingsResponse
    {
        public MigrationPlatformExport SourcePlatform { get; set; }
        public MigrationPlatformImport DestinationPlatform { get; set; }
        public BatchConfigSettingsDto Settings { get; set; } = new ();
    }
}
