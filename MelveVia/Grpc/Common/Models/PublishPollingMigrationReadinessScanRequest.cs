/*
 * Carries the same four identifiers as the completed-scan request, for the polling case.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    public class PublishPollingMigrationReadinessScanRequest
    {
        public string Id { get; set; }

        public Guid ConfigurationId { get; set; }

        public Guid CustomerId { get; set; }
        public Guid UserId { get; set; }
    }
}
