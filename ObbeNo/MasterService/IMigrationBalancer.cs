using MelveVia.Grpc.Common.Models;

namespace ObbeNo.MasterService;

/// <summary>
/// Chooses the secondary service that runs the next migration item.
/// </summary>
public interface IMigrationBalancer
{
    /// <summary>
    /// The chosen secondary, or null when none is online with room for another item.
    /// </summary>
    ActiveSecondaryServiceData SelectSecondaryService(IEnumerable<ActiveSecondaryServiceData> servers, bool allocateBusyFirst);
}
