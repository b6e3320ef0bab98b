/*
 * Event data for a stopped secondary migration service, with the time it stopped.
 */
namespace MelveVia.Grpc.Common.Models.Events
{
    public class SecondaryMigrationServiceStoppedEventArgs : EventArgs
    {
        public string ServiceId { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
