/*
 * Data holder for machine, platform and configuration facts gathered when a migration starts.
 * Create fills every property except ServerCount from the configuration, the process environment
 * and hardware figures the caller has already measured.
 */
using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

public class MigrationStartingData
{
    private string _domainId;
    private string _domain;
    private string _version;
    private bool _isMultiserver;
    private double _cpuSpeed;
    private double _cpuCores;
    private double _cpuClockSpeed;
    private double _memory;
    private double _freeDiskSpace;
    private double _totalDiskSpace;
    private string _timeZone;
    private bool _adjustForDaylightSavings;
    private string _sourcePlatform;
    private string _destinationPlatform;
    private string _operatingSystem;
    private string _platformArchitecture;
    private string _netFrameworkVersion;
    private bool _migrationReadinessScanCompleted;
    private MigrationReadinessWarning _driveReadinessWarning;
    private string _traceLevel;
    /// <summary>
    /// Holds a string produced from the configuration, not the Configuration object itself.
    /// </summary>
    private string _configuration;
    private string _machineName;
    /// <summary>
    /// Not assigned by Create, so it stays 0 unless a caller sets it afterwards.
    /// </summary>
    private int _serverCount;

    /// <summary>
    /// Create fills this from the configuration's LicenseKey, not from the domain name.
    /// </summary>
    public string DomainId
    {
        get { return _domainId; }
        set { _domainId = value; }
    }

    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
    }

    public string Version
    {
        get { return _version; }
        set { _version = value; }
    }

    public bool IsMultiserver
    {
        get { return _isMultiserver; }
        set { _isMultiserver = value; }
    }

    /// <summary>
    /// Create fills this from its maxClockSpeed argument, while CpuClockSpeed takes the separate
    /// cpuClockSpeed argument.
    /// </summary>
    public double CpuSpeed
    {
        get { return _cpuSpeed; }
        set { _cpuSpeed = value; }
    }

    public double CpuCores
    {
        get { return _cpuCores; }
        set { _cpuCores = value; }
    }

    public double CpuClockSpeed
    {
        get { return _cpuClockSpeed; }
        set { _cpuClockSpeed = value; }
    }

    public double Memory
    {
        get { return _memory; }
        set { _memory = value; }
    }

    public double FreeDiskSpace
    {
        get { return _freeDiskSpace; }
        set { _freeDiskSpace = value; }
    }

    public double TotalDiskSpace
    {
        get { return _totalDiskSpace; }
        set { _totalDiskSpace = value; }
    }

    public string TimeZone
    {
        get { return _timeZone; }
        set { _timeZone = value; }
    }

    public bool AdjustForDaylightSavings
    {
        get { return _adjustForDaylightSavings; }
        set { _adjustForDaylightSavings = value; }
    }

    /// <summary>
    /// Create takes this from MigrationPlatform, the export side, and DestinationPlatform from
    /// MigrationPlatformImport.
    /// </summary>
    public string SourcePlatform
    {
        get { return _sourcePlatform; }
        set { _sourcePlatform = value; }
    }

    public string DestinationPlatform
    {
        get { return _destinationPlatform; }
        set { _destinationPlatform = value; }
    }

    public string OperatingSystem
    {
        get { return _operatingSystem; }
        set { _operatingSystem = value; }
    }

    /// <summary>
    /// Create always sets the same fixed string here, whatever machine runs it.
    /// </summary>
    public string PlatformArchitecture
    {
        get { return _platformArchitecture; }
        set { _platformArchitecture = value; }
    }

    public string NetFrameworkVersion
    {
        get { return _netFrameworkVersion; }
        set { _netFrameworkVersion = value; }
    }

    public bool MigrationReadinessScanCompleted
    {
        get { return _migrationReadinessScanCompleted; }
        set { _migrationReadinessScanCompleted = value; }
    }

    public MigrationReadinessWarning DriveReadinessWarning
    {
        get { return _driveReadinessWarning; }
        set { _driveReadinessWarning = value; }
    }

    public string TraceLevel
    {
        get { return _traceLevel; }
        set { _traceLevel = value; }
    }

    public string Configuration
    {
        get { return _configuration; }
        set { _configuration = value; }
    }

    public string MachineName
    {
        get { return _machineName; }
        set { _machineName = value; }
    }

    public int ServerCount
    {
        get { return _serverCount; }
        set { _serverCount = value; }
    }

    /// <summary>
    /// Fills the object in one initializer. OperatingSystem and MachineName come from the running
    /// process environment, and Version comes from VersionHelper. Configuration is a string copy
    /// made by CoreConfigurationUtils, and the enum settings are stored by name through ToString.
    /// Hardware figures and the time zone are copied from the arguments unchanged.
    /// </summary>
    public static MigrationStartingData Create(Configuration configuration,
        bool migrationReadinessScanCompleted,
        MigrationReadinessWarning migrationReadinessWarning,
        string dotNetVersion,
        double cpuClockSpeed,
        double cpuCores,
        double maxClockSpeed,
        double freeDiskSpace,
        double totalDiskSpace,
        double memory,
        string timeZone,
        bool adjustDaylightSavingsAutomatically)
    {
        var msd = new MigrationStartingData
        {
            PlatformArchitecture = "machinex64",
            Configuration = CoreConfigurationUtils.CopyConfigurationForStartDataAsString(configuration),
            CpuClockSpeed = cpuClockSpeed,
            CpuCores = cpuCores,
            CpuSpeed = maxClockSpeed,
            Domain = configuration.ImportDomain,
            MigrationReadinessScanCompleted = migrationReadinessScanCompleted,
            DriveReadinessWarning = migrationReadinessWarning,
            SourcePlatform = configuration.MigrationPlatform.ToString(),
            FreeDiskSpace = freeDiskSpace,
            TotalDiskSpace = totalDiskSpace,
            DestinationPlatform = configuration.MigrationPlatformImport.ToString(),
            IsMultiserver = configuration.MultiServerMigration,
            DomainId = configuration.LicenseKey,
            Memory = memory,
            OperatingSystem = Environment.OSVersion.VersionString,
            NetFrameworkVersion = dotNetVersion,
            TimeZone = timeZone,
            TraceLevel = configuration.TraceLevel.ToString(),
            Version = VersionHelper.GetInfoAppVersionString(),
            MachineName = Environment.MachineName,
            AdjustForDaylightSavings = adjustDaylightSavingsAutomatically
        };

        return msd;
    }
}
