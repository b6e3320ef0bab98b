/*
 * Holds reported state for a service as plain get/set properties over private fields, with no
 * validation or change notification.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;

public sealed class ServiceInfo
{
    private string machineName;
    /// <summary>
    /// Left unset, this stays default(DateTime), which is DateTime.MinValue.
    /// </summary>
    private DateTime lastMigrationStartTime;
    /// <summary>
    /// Kept as text rather than a TimeSpan, so any formatting is done by whoever sets it.
    /// </summary>
    private string uptime;
    /// <summary>
    /// No range check is made, so negative values are stored as given.
    /// </summary>
    private int numberOfRunningTasks;
    private SecondaryServiceStatus status;
    /// <summary>
    /// Version and versionString are set independently; neither setter updates the other, so they
    /// can disagree.
    /// </summary>
    private Version version;
    private string versionString;
    /// <summary>
    /// Separate from status: setting one does not change the other.
    /// </summary>
    private bool isPrimaryService;
    public ServiceInfo()
    {
    }
    public string MachineName
    {
        get
        {
            return machineName;
        }
        set
        {
            machineName = value;
        }
    }
    public DateTime LastMigrationStartTime
    {
        get
        {
            return lastMigrationStartTime;
        }
        set
        {
            lastMigrationStartTime = value;
        }
    }
    public string Uptime
    {
        get
        {
            return uptime;
        }
        set
        {
            uptime = value;
        }
    }
    public int NumberOfRunningTasks
    {
        get
        {
            return numberOfRunningTasks;
        }
        set
        {
            numberOfRunningTasks = value;
        }
    }
    public SecondaryServiceStatus Status
    {
        get
        {
            return status;
        }
        set
        {
            status = value;
        }
    }
    public Version Version
    {
        get
        {
            return version;
        }
        set
        {
            version = value;
        }
    }
    public string VersionString
    {
        get
        {
            return versionString;
        }
        set
        {
            versionString = value;
        }
    }
    public bool IsPrimaryService
    {
        get
        {
            return isPrimaryService;
        }
        set
        {
            isPrimaryService = value;
        }
    }
}
