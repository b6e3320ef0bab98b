using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;

namespace ObbeNo.MasterService;

/// <summary>
/// The secondary services the primary knows of, from their heartbeats.
/// </summary>
public interface IMigrationSlavesManager
{
    void OnHeartbeat(HeartbeatEventArgs heartbeat);

    void OnServiceStopped(string serviceId);

    /// <summary>
    /// Counts an item just handed to the secondary, until its next heartbeat counts it.
    /// </summary>
    void OnItemAssigned(string serviceId);

    /// <summary>
    /// Every known secondary, with its status as of now.
    /// </summary>
    List<ActiveSecondaryServiceData> GetServers();

    /// <summary>
    /// The items the secondary runs, by migration; null for an unknown secondary.
    /// </summary>
    SecondaryServiceStateResult GetState(string serviceId);

    ISecondaryMigrationServiceClient GetClient(string serviceId);
}
