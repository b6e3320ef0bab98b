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
        RunFailedItemsOnly
    }
}
