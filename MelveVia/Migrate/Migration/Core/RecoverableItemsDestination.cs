using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Where recoverable items end up in the destination.
    /// </summary>
    public enum RecoverableItemsDestination
    {
        [Description("Recoverable Items")]
        RecoverableItems,
        [Description("Mailbox")]
        Mailbox,

        // Values that callers name and that had no member of their own.
        GoogleWorkspaceLabel = 2,
    }
}
