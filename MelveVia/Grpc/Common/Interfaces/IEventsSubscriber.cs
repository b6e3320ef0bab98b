using System;
using MelveVia.Grpc.Common.Models.Events;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Subscribe to gRPC events
    /// </summary>
    public interface IEventsSubscriber
    {
        /// <summary>
        /// Current migration state changed event
        /// </summary>
        event EventHandler<StateChangedEventArgs> StateChanged;

        /// <summary>
        /// Secondary migration Service sepcific migration item state changed event
        /// </summary>
        event EventHandler<HeartbeatEventArgs> SecondaryMigrationServiceHeartbeatRaised;

        /// <summary>
        /// Secondary Migration Service stopped event
        /// </summary>
        event EventHandler<SecondaryMigrationServiceStoppedEventArgs> SecondaryMigrationServiceStoppedRaised;

        /// <summary>
        /// Migraiton stoped by the primary migration service for specific reason event
        /// </summary>
        event EventHandler<MigrationStoppedEventArgs> MigrationStoppedRaised;

        /// <summary>
        /// Secondary service error raised
        /// </summary>
        event EventHandler<ErrorMessageEventArgs> SecondaryServiceErrorRaised;

        /// <summary>
        /// Raised overall migration state changed
        /// </summary>
        /// <param name="e"></param>
        void OnStateChanged(StateChangedEventArgs e);

        /// <summary>
        /// Raised slave migration stopped
        /// </summary>
        /// <param name="e"></param>
        void OnSlaveMigrationStopped(MigrationStoppedEventArgs e);

        /// <summary>
        /// Raised secondary migration service heartbeat
        /// </summary>
        /// <param name="e"></param>
        void OnSecondaryMigrationServiceHeartbeat(HeartbeatEventArgs e);

        /// <summary>
        /// Raised secondary migration service available
        /// </summary>
        /// <param name="e"></param>
        void OnSecondaryMigrationServiceStopped(SecondaryMigrationServiceStoppedEventArgs e);


        /// <summary>
        /// Raised secondary service error message
        /// </summary>
        /// <param name="e"></param>
        void OnSecondaryMigrationServiceError(ErrorMessageEventArgs e);
    }
}
