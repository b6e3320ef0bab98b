using System.ComponentModel;

namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary> Item scan type. </summary>
    public enum EnvironmentScanType
    {
        /// <summary> All user items. </summary>
        [Description("All Users")]
        AllItems = 0,

        /// <summary> Only items selected to be migrated. </summary>
        [Description("Selected Users")]
        SelectedToMigrateItems = 1,

        // Values that callers name and that had no member of their own.
        Scan = 2,

        // Other spellings that callers use for the values above.
        Environment = AllItems,
        Selected_Entities = SelectedToMigrateItems,
    }
}
