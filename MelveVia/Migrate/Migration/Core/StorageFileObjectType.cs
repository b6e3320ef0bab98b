/*
 * Kind of stored file object, with display text; Doc is shown as Document.
 */
using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    public enum StorageFileObjectType
    {
        [Description("None")]
        None,
        [Description("Document")]
        Doc,
        [Description("Folder")]
        Folder,
        [Description("Shortcut")]
        Shortcut
    }
}
