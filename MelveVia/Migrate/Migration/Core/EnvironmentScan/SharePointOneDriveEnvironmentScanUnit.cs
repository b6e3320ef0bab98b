using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    /// <summary>
    /// One scanned item of a document site or personal drive, together with its per-role permission
    /// counts.
    /// </summary>
    public class SharePointOneDriveEnvironmentScanUnit : BaseEnvironmentScanUnit
    {
        public SharePointOneDriveEnvironmentScanUnit() 
        {
            // Both strings are set to empty in each constructor as well as in their initializers,
            // so they are never null after construction.
            LimitedAccessReason = string.Empty;
            RestrictionType = string.Empty;
        }

        public SharePointOneDriveEnvironmentScanUnit(ScanItemValidationResult validationResult) : base(validationResult)
        {
            LimitedAccessReason = string.Empty;
            RestrictionType = string.Empty;
        }

        /// <summary>
        /// The library collection.
        /// </summary>
        public string Library { get; set; }

        /// <summary>
        /// Inheritance state stored as free text.
        /// </summary>
        public string Inheritance { get; set; }

        /// <summary>
        /// Indicates if the file is checked out or not.
        /// </summary>
        public bool IsCheckedOut { get; set; }
        /// <summary>
        /// Represents the total number of permissions with a "Full Control" role.
        /// </summary>
        public long FullControl { get; set; }
        /// <summary>
        /// Represents the total number of permissions with a "Design" role.
        /// </summary>
        public long Design { get; set; }
        /// <summary>
        /// Represents the total number of permissions with a "Edit" role.
        /// </summary>
        public long Edit { get; set; }
        /// <summary>
        /// Represents the total number of permissions with a "Contribute" role.
        /// </summary>
        public long Contribute { get; set; }
        /// <summary>
        /// Represents the total number of permissions with a "Read" role.
        /// </summary>
        public long Read { get; set; }
        /// <summary>
        /// Represents the total number of permissions with a "Viewer" role.
        /// </summary>
        public long Viewer { get; set; }
        /// <summary>
        /// Indicates if this item required any kind of operation due to access limitations.
        /// </summary>
        public bool RequiresLimitedAccess { get; set; }
        /// <summary>
        /// Stores the reason why this item required a limited access operation.
        /// This value is only valid if RequiresLimitedAccess is true
        /// </summary>
        public string LimitedAccessReason { get; set; } = string.Empty;

        /// <summary>
        /// Number of members removed by a limited-access operation.
        /// </summary>
        public int RemovedMembersCount { get; set; }
        /// <summary>
        /// Number of roles lowered by a limited-access operation.
        /// </summary>
        public int DowngradedRolesCount { get; set; }
        public string RestrictionType { get; set; } = string.Empty;
    }
}
