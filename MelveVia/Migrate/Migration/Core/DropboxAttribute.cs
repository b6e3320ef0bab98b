/*
 * Marks reporting layout members that belong to the Dropbox category.
 */
namespace MelveVia.Migrate.Migration.Core;

public class DropboxAttribute : ReportingLayoutCategoryAttribute
{
    public DropboxAttribute()
    {
    }
}
