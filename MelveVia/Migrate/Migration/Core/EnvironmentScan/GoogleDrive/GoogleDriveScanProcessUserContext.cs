/*
 * Per-user Google Drive scan context: the base gets the item's export and import user names,
 * folder and import type, and two external counters start at zero.
 */
using MelveVia.Grpc.Common.Models;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class GoogleDriveScanProcessUserContext : ScanProcessUserContextBase
    {
        public GoogleDriveScanProcessUserContext(ItemToScan item): base(item.ExportUserName, item.ImportUserName, item.Folder, item.ImportType)
        {
        }

        public long SharedExternally { get; set; } = 0;
        public long OwnedExternally { get; set; } = 0;
    }
}
