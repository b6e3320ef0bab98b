using System.Globalization;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Interface;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

namespace MelveVia.Migrate.Migration.Core.Windows;

/// <summary>
/// The machine's figures that the migration service logs at its start and a migration reports
/// when it starts: the CPU and memory read through WMI (0 where WMI cannot be read), the system
/// drive's space in GB, and the local time zone.
/// </summary>
public class SystemInfoHelper
{
    private readonly IWmiReader _wmiReader;
    private readonly IDiskReader _diskReader;
    private CpuInfoModel _cpu;

    public SystemInfoHelper()
        : this(new WmiReader(), new DiskInfoReader())
    {
    }

    public SystemInfoHelper(IWmiReader wmiReader, IDiskReader diskReader)
    {
        _wmiReader = wmiReader ?? throw new ArgumentNullException(nameof(wmiReader));
        _diskReader = diskReader ?? throw new ArgumentNullException(nameof(diskReader));
    }

    /// <summary>
    /// The CPU's current clock speed, in MHz.
    /// </summary>
    public double GetCpu() => Parse(GetCpuInfo()?.CurrentClockSpeed);

    public double GetNumberOfCores() => Parse(GetCpuInfo()?.NumberOfCores);

    /// <summary>
    /// The CPU's maximum clock speed, in MHz.
    /// </summary>
    public double GetMaxClockSpeed() => Parse(GetCpuInfo()?.MaxClockSpeed);

    public double GetFreeSpace() => GetSystemDrive()?.TotalFreeSpace ?? 0;

    public double GetTotalSpace() => GetSystemDrive()?.TotalSize ?? 0;

    /// <summary>
    /// The installed memory, in GB.
    /// </summary>
    public double GetMemory() => Parse(_wmiReader.Read<PhysicalMemoryInfoModel>()?.Capacity) / (1024d * 1024d * 1024d);

    public string GetTimeZone()
    {
        var caption = _wmiReader.Read<TimeZoneInfoModel>()?.Caption;
        return string.IsNullOrEmpty(caption) ? TimeZoneInfo.Local.DisplayName : caption;
    }

    /// <summary>
    /// Whether the clock follows daylight saving time on its own: the local time zone has it (the
    /// system reports none where the automatic adjustment is turned off).
    /// </summary>
    public bool IsAdjustedForDaylightSavingTimeAutomatically() => TimeZoneInfo.Local.SupportsDaylightSavingTime;

    private CpuInfoModel GetCpuInfo() => _cpu ??= _wmiReader.Read<CpuInfoModel>();

    private LogicalDriveInfoModel GetSystemDrive()
    {
        var drives = _diskReader.Read();
        return drives.FirstOrDefault(d => d.IsSystem) ?? drives.FirstOrDefault();
    }

    private static double Parse(string value) =>
        double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : 0;
}
