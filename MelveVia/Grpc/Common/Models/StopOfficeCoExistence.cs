/*
 * Identifies the co-existence run to stop by Id and configuration.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    public class StopOfficeCoExistence
    {
        public string Id { get; set; }

        public Guid ConfigurationId { get; set; }
    }
}
