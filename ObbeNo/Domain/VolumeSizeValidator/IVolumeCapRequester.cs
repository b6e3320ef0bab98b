using MelveVia.Grpc.Common.Models;
using ObbeNo.Common.Models.VolumeCap;

namespace ObbeNo.Domain.VolumeSizeValidator;

public interface IVolumeCapRequester
{
    /// <summary>
    /// The licence's cap and the document volume migrated under it, from the licence tracker;
    /// without <paramref name="refresh"/> a state read in the last minutes may serve. Throws when
    /// the tracker gives no state.
    /// </summary>
    VolumeCapState GetVolumeState(VolumeCapRequestParameters parameters, bool refresh);
}
