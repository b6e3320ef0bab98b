/*
 * Event payload that names a configuration together with the user and customer identifiers behind
 * the deletion.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    public class DeleteConfigBatchEvent
    {
        public DeleteConfigBatchEvent()
        {

        }

        public Guid ConfigurationId { get; set; }
        public Guid UserId { get; set; }
        public Guid CustomerId { get; set; }
    }
}
