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
        SelectedToMigrateItems = 1
    }
}
