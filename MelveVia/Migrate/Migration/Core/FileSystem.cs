/*
 * Reporting layout category type that adds nothing to its base attribute.
 */
namespace MelveVia.Migrate.Migration.Core;

public class FileSystem : ReportingLayoutCategoryAttribute
{
}
