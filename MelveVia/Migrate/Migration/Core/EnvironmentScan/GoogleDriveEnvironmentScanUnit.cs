/*
 * One Google Drive scan result: role counts for commenters, owners, writers, readers and
 * organizers on the item, its parent ids, and flags for external ownership and shared drives.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    public class GoogleDriveEnvironmentScanUnit : BaseEnvironmentScanUnit
    {
        public GoogleDriveEnvironmentScanUnit()
        {
        }

        /// <summary>
        /// Hands the validation result to the base constructor and adds nothing; ParentIds stays
        /// null with either constructor.
        /// </summary>
        public GoogleDriveEnvironmentScanUnit(ScanItemValidationResult validationResult) : base(validationResult)
        {
        }

        public bool OwnedExternally { get; set; } = false;
        public int Commenters { get; set; }
        public int Owners { get; set; }
        public int Writers { get; set; }
        public int Readers { get; set; }
        public int Organizers { get; set; } = 0;
        public List<string> ParentIds { get; set; }

        public bool IsSharedDrive { get; set; } = false;

    }
}
