/*
 * Builds the workstation's drive list that SystemInfoHelper reads its system drive from: it keeps
 * only fixed drives that are ready, turns their byte counts into gigabytes, and compares each root
 * with the system folder's root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Interface;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth
{
    /// <summary>
    /// Lists the ready fixed drives, with their sizes in gigabytes; the drive holding the system
    /// folder is marked IsSystem.
    /// </summary>
    public class DiskInfoReader : IDiskReader
    {
        /// <summary>
        /// Binary gigabytes, so 536870912 free bytes read as 0.5.
        /// </summary>
        private const double BytesPerGigabyte = 1024d * 1024d * 1024d;

        public List<LogicalDriveInfoModel> Read()
        {
            // For a system folder of C:\Windows\System32 this is C:\. The comparison ignores case,
            // and an empty root marks no drive.
            var systemRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            return DriveInfo.GetDrives()
                .Where(drive => drive.IsReady && drive.DriveType == System.IO.DriveType.Fixed)
                .Select(drive => new LogicalDriveInfoModel
                {
                    Label = drive.Name,
                    TotalFreeSpace = drive.TotalFreeSpace / BytesPerGigabyte,
                    TotalSize = drive.TotalSize / BytesPerGigabyte,
                    IsSystem = !string.IsNullOrEmpty(systemRoot) && string.Equals(drive.RootDirectory.FullName, systemRoot, StringComparison.OrdinalIgnoreCase)
                })
                .ToList();
        }
    }
}
