/*
 * Heartbeat snapshot from a service instance, giving its session, names, timestamp, user capacity,
 * version and primary role, along with any pending operation, host update and Defender flags, and
 * default secondary service settings.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events;

public class HeartbeatEventArgs : EventArgs
{
    public Guid SessionId { get; set; }
    public string SlaveName { get; set; }
    public string HostName { get; set; }
    public string VmName { get; set; }
    public DateTime Timestamp { get; set; }
    public int MaxUsers { get; set; }
    /// <summary>
    /// Maps each string key to the secondary service items being processed under it.
    /// </summary>
    public Dictionary<string, List<SecondaryServiceProcessingItem>> State { get; set; }
    public string Version { get; set; }
    public bool IsPrimary { get; set; }
    public PendingOperation PendingOperation { get; set; }
    public bool WindowsUpdateDisabled { get; set; }
    public bool WindowsDefenderInstalled { get; set; }

	public SecondaryServiceSettingsDefaults SecondaryServiceSettingsDefaults { get; set; }
}
