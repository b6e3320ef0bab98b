/*
 * Identifies a completed migration readiness scan by string Id plus configuration, customer and
 * user Guids.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    public class PublishCompleteMigrationReadinessScanRequest
    {
        public string Id { get; set; }

        public Guid ConfigurationId { get; set; }

        public Guid CustomerId { get; set; }

        public Guid UserId { get; set; }
    }
}
