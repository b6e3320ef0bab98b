/*
 * Event data naming the stopped migration and its service.
 */
namespace MelveVia.Grpc.Common.Models.Events
{
    public class MigrationStoppedEventArgs : EventArgs
    {
        public string MigrationId { get; set; }
        public string ServiceId { get; set; }
    }
}
