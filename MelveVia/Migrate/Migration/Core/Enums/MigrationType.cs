using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core.Enums
{
    /// <summary>
    /// Whether to run the whole migration or only retry the items that failed.
    /// </summary>
    public enum MigrationType
    {
        [Description("Normal Migration")]
        RunMigration,
        [Description("Failed Items Only")]
        RunFailedItemsOnly,

        // Values that callers name and that had no member of their own.
        Copy = 2,
        Export = 3,
        Exchange = 4,
        Incremental = 5,
        User = 6,

        // Other spellings that callers use for the values above.
        Normal = RunMigration,
        Migrate = RunMigration,
        Std = RunMigration,
        FailedItems = RunFailedItemsOnly,
        Retry = RunFailedItemsOnly,
        DeltaMigration = Incremental,
    }
}
