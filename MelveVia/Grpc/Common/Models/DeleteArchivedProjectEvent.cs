/*
 * Event payload that names an archived project together with the user and customer identifiers
 * behind the deletion.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    public class DeleteArchivedProjectEvent
    {
        public DeleteArchivedProjectEvent()
        {

        }

        public Guid ProjectId { get; set; }
        public Guid UserId { get; set; }
        public Guid CustomerId { get; set; }
    }
}
