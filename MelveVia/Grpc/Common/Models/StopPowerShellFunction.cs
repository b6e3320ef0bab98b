/*
 * Request to stop a PowerShell function run, carrying the same identifiers, context and context
 * parameters as the start request, with an Output field instead of a timeout.
 */
using System;
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models
{
    public class StopPowerShellFunction
    {
        public string Id { get; set; }

        public Guid CustomerId { get; set; }

        public Guid UserId { get; set; }

        public Guid ConfigurationId { get; set; }

        public PowerShellFunctionContext Context { get; set; }

        public IDictionary<string, object> ContextParameters { get; set; } = new Dictionary<string, object>();

        public ActionResult<PowerShellReturnOutput> Output { get; set; }

        public Guid ProjectId { get; set; }

        public int PlatformConnectionId { get; set; }
    }
}
