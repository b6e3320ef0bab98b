/*
 * Event arguments that report an item's new ResultStatus together with its item, migration and
 * service ids.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events
{
    public class StateChangedEventArgs : EventArgs
    {
        public string ItemId { get; set; }

        public string MigrationId { get; set; }

        public string ServiceId { get; set; }

        public ResultStatus ResultStatus { get; set; }

        public bool FailedOnStart { get; set; }
    }
}
