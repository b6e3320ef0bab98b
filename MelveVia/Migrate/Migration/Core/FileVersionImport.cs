/*
 * Import-side file version that adds nothing to the id and size of FileVersionBase.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class FileVersionImport : FileVersionBase
    {
        public FileVersionImport() : base() { }
    }
}
