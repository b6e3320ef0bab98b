/*
 * How recoverable items are handled, with display text for the three real values, 0 to 2.
 */
using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    public enum RecoverableItemsMigration
    {
        [Description("None")]
        None,
        [Description("Include Recoverable Items")]
        IncludeRecoverableItems,
        [Description("Recoverable Items Only")]
        RecoverableItemsOnly,

        // Other spellings that callers use for the values above.
        Normal = None,
        /// <summary>
        /// These aliases share numbers with the members above: Primary and DeletionsOnly mean
        /// IncludeRecoverableItems, and Skip means RecoverableItemsOnly.
        /// </summary>
        Primary = IncludeRecoverableItems,
        DeletionsOnly = IncludeRecoverableItems,
        SecondStageOnly = RecoverableItemsOnly,
        Skip = RecoverableItemsOnly,
    }
}
