/*
 * Stores the outcome of an update check: an update flag, a version, an IP address, a machine name,
 * a details text and an UpdateState. Every property stores and returns its value without checks or
 * side effects. Until they are set, the flag is false, the reference values are null and
 * UpdateStatus holds the enum's zero value.
 */
using System;

public sealed class UpdateCheckResult
{
    private bool update;
    private Version version;
    private string ipAddress;
    private string machineName;
    private string updateDetails;
    private UpdateState updateStatus;
    public UpdateCheckResult()
    {
    }
    /// <summary>
    /// Update and UpdateStatus are separate fields; setting one never changes the other, so callers
    /// must keep the two consistent.
    /// </summary>
    public bool Update
    {
        get
        {
            return update;
        }
        set
        {
            update = value;
        }
    }
    public System.Version Version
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
    public string IpAddress
    {
        get
        {
            return ipAddress;
        }
        set
        {
            ipAddress = value;
        }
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
    public string UpdateDetails
    {
        get
        {
            return updateDetails;
        }
        set
        {
            updateDetails = value;
        }
    }
    public UpdateState UpdateStatus
    {
        get
        {
            return updateStatus;
        }
        set
        {
            updateStatus = value;
        }
    }
}
