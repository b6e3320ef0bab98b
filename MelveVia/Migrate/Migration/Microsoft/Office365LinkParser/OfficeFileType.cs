/*
 * Names three Office file kinds plus None, which is listed first and so is the enum's default
 * value 0.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Office365LinkParser
{
    public enum OfficeFileType
    {
        None,
        Word,
        Excel,
        PowerPoint,
    }
}
