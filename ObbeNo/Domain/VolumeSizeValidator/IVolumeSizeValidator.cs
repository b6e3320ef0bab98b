using MelveVia.Grpc.Common.Models;
using ObbeNo.Common.Models.VolumeCap;

namespace ObbeNo.Domain.VolumeSizeValidator;

/// <summary>
/// Watches a running migration's document volume against its licence's cap, one watch per
/// application (batch) name, and raises <see cref="OnStatusChanged"/> when the cap's state changes.
/// </summary>
public interface IVolumeSizeValidator
{
    event EventHandler<VolumeStatusChangedEventArgs> OnStatusChanged;

    /// <summary>
    /// The last state read for the application's licence.
    /// </summary>
    VolumeCapState GetState(string applicationName);

    void StartWatch(string applicationName, VolumeCapRequestParameters parameters);

    void StopWatch(string applicationName);
}
