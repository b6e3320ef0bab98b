/*
 * Request to run a PowerShell function for a customer, user, configuration, project and platform
 * connection, holding the function context and extra context parameters.
 */
using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    public class StartPowerShellFunction
    {
        public string Id { get; set; }

        public Guid CustomerId { get; set; }

        public Guid UserId { get; set; }

        public Guid ConfigurationId { get; set; }

        public PowerShellFunctionContext Context { get; set; }

        public IDictionary<string, object> ContextParameters { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Nullable, so it stays null unless a timeout is given.
        /// </summary>
        public TimeSpan? Timeout { get; set; }

        public Guid ProjectId { get; set; }

        public int PlatformConnectionId { get; set; }
    }
}
