/*
 * Marks configuration settings that apply to Dropbox import.
 */
namespace MelveVia.Migrate.Migration.Core;

public class DropboxImportSettingAttribute : ConfigurationAttribute
{
    public DropboxImportSettingAttribute()
    {
    }
}
