/*
 * One processing item: its Id, UTC start time and count of active process workers.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    public class SecondaryServiceProcessingItem
    {
        public string Id { get; set; }

        public DateTime StartTimeUtc { get; set; }

        public int ActiveProcessWorkers { get; set; }
    }
}
