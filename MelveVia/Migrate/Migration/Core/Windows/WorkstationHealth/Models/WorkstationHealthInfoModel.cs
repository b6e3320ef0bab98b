/*
 * Collects one workstation's snapshot: the six WMI-backed models, the drive list and the
 * installed-app list, along with project, machine and user identifiers. It can be built empty and
 * filled by setters, or built through the constructor that takes the hardware and app parts.
 */
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

public class WorkstationHealthInfoModel
{
    public Guid ProjectId
    {
        get;
        set;
    }

    public string UniqueMachineName
    {
        get;
        set;
    }

    public string UserEmail
    {
        get;
        set;
    }

    public CpuInfoModel Cpu
    {
        get;
        set;
    }

    public List<LogicalDriveInfoModel> Drives
    {
        get;
        set;
    }

    public GpuInfoModel Gpu
    {
        get;
        set;
    }

    public OsInfoModel Os
    {
        get;
        set;
    }

    public TimeZoneInfoModel TimeZone
    {
        get;
        set;
    }

    public ComputerSystemInfoModel ComputerSystem
    {
        get;
        set;
    }

    public PhysicalMemoryInfoModel PhysicalMemory
    {
        get;
        set;
    }

    public List<InstalledAppInfoModel> InstalledApps
    {
        get;
        set;
    }

    public WorkstationHealthInfoModel()
    {
    }

    /// <summary>
    /// Sets the hardware, drive and app parts but leaves ProjectId as Guid.Empty and
    /// UniqueMachineName and UserEmail as null. Note that apps comes before drives in the parameter
    /// order.
    /// </summary>
    public WorkstationHealthInfoModel(CpuInfoModel cpu,
        GpuInfoModel gpu,
        OsInfoModel os,
        TimeZoneInfoModel timeZone,
        ComputerSystemInfoModel computerSystem,
        PhysicalMemoryInfoModel physicalMemory,
        List<InstalledAppInfoModel> apps,
        List<LogicalDriveInfoModel> drives)
    {
        Cpu = cpu;
        Gpu = gpu;
        Os = os;
        TimeZone = timeZone;
        ComputerSystem = computerSystem;
        PhysicalMemory = physicalMemory;
        Drives = drives;
        InstalledApps = apps;
    }
}
