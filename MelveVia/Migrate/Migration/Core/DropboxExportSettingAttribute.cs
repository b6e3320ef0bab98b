/*
 * Marks configuration settings that apply to Dropbox export.
 */
namespace MelveVia.Migrate.Migration.Core;

public class DropboxExportSettingAttribute : ConfigurationAttribute
{
    public DropboxExportSettingAttribute()
    {
    }
}
