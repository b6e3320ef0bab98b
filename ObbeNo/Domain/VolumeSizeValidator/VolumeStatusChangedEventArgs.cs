using MelveVia.Grpc.Common.Models;

namespace ObbeNo.Domain.VolumeSizeValidator;

/// <summary>
/// The new volume cap state of a watched application.
/// </summary>
public class VolumeStatusChangedEventArgs : EventArgs
{
    public VolumeStatusChangedEventArgs(VolumeCapState state)
    {
        State = state;
    }

    public VolumeCapState State { get; }
}
