/*
 * Gathers a workstation snapshot by running several WMI-backed model reads one after another, then
 * reading installed applications and disks, and packing everything into one result. The readers
 * are either created internally or injected. The application pattern list is held on the instance
 * and handed to the apps reader on each Read.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Interface;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth
{
    public class WorkstationHealthReader : ISystemInfoReader<WorkstationHealthInfoModel>
    {
        private readonly IDiskReader _diskReader;

        private readonly IWmiReader _wmiReader;

        private readonly IAppsReader _appsReader;

        /// <summary>
        /// Stays null unless it is set through the property or the pattern constructor; the
        /// injecting constructor does not set it.
        /// </summary>
        private List<string> _installedApplicationPatterns;
        public List<string> InstalledApplicationPatterns
        {
            get
            {
                return _installedApplicationPatterns;
            }
            set
            {
                _installedApplicationPatterns = value;
            }
        }

        public WorkstationHealthReader()
        {
            _diskReader = new DiskInfoReader();
            _wmiReader = new WmiReader();
            _appsReader = new InstalledAppsReader();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the default readers exist before the patterns
        /// are stored.
        /// </summary>
        public WorkstationHealthReader(List<string> installedApplicationPatterns) : this()
        {
            InstalledApplicationPatterns = installedApplicationPatterns;
        }

        public WorkstationHealthReader(IDiskReader diskInfoReader, IWmiReader wmiReader, IAppsReader appsInfoReader)
        {
            _diskReader = diskInfoReader;
            _wmiReader = wmiReader;
            _appsReader = appsInfoReader;
        }

        /// <summary>
        /// With WmiReader, a failed mapping yields null, and that null passes straight into the
        /// result model.
        /// </summary>
        public WorkstationHealthInfoModel Read()
        {
            var osInfo = _wmiReader.Read<OsInfoModel>();
            var cpuInfo = _wmiReader.Read<CpuInfoModel>();
            var gpuInfo = _wmiReader.Read<GpuInfoModel>();
            var computerSystemInfo = _wmiReader.Read<ComputerSystemInfoModel>();
            var timeZoneInfo = _wmiReader.Read<TimeZoneInfoModel>();
            var memoryInfo = _wmiReader.Read<PhysicalMemoryInfoModel>();
            var installedApps = _appsReader.Read(InstalledApplicationPatterns);
            var logicalDrives = _diskReader.Read();
            return new WorkstationHealthInfoModel(cpuInfo, gpuInfo, osInfo, timeZoneInfo, computerSystemInfo, memoryInfo, installedApps, logicalDrives);
        }
    }
}
