/*
 * Passes what the secondaries send over gRPC to the primary's own handlers: each On method raises
 * one event with its arguments, synchronously on the caller's thread, and does nothing while no
 * handler is subscribed.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Events;

namespace ObbeNo.MasterService.Events;

/// <summary>
/// The primary's end of the events that the secondaries send over gRPC: each call raises the
/// matching event for the primary's own parts.
/// </summary>
public class EventsSubscriber : IEventsSubscriber
{
    public event EventHandler<StateChangedEventArgs> StateChanged;

    public event EventHandler<HeartbeatEventArgs> SecondaryMigrationServiceHeartbeatRaised;

    public event EventHandler<SecondaryMigrationServiceStoppedEventArgs> SecondaryMigrationServiceStoppedRaised;

    public event EventHandler<MigrationStoppedEventArgs> MigrationStoppedRaised;

    public event EventHandler<ErrorMessageEventArgs> SecondaryServiceErrorRaised;

    /// <summary>
    /// The null-conditional call reads the delegate once, so a handler removed on another thread
    /// meanwhile cannot cause a NullReferenceException.
    /// </summary>
    public void OnStateChanged(StateChangedEventArgs e) => StateChanged?.Invoke(this, e);

    public void OnSlaveMigrationStopped(MigrationStoppedEventArgs e) => MigrationStoppedRaised?.Invoke(this, e);

    public void OnSecondaryMigrationServiceHeartbeat(HeartbeatEventArgs e) => SecondaryMigrationServiceHeartbeatRaised?.Invoke(this, e);

    public void OnSecondaryMigrationServiceStopped(SecondaryMigrationServiceStoppedEventArgs e) => SecondaryMigrationServiceStoppedRaised?.Invoke(this, e);

    /// <summary>
    /// If a handler throws, the exception reaches the caller, and later handlers are not called.
    /// </summary>
    public void OnSecondaryMigrationServiceError(ErrorMessageEventArgs e) => SecondaryServiceErrorRaised?.Invoke(this, e);
}
