/*
 * Caller identity for requests: user, customer and session Guids plus IP address and user agent,
 * serving both the user-context and audit interfaces.
 */
using System;
using MelveVia.Grpc.Common.Interfaces;

namespace MelveVia.Grpc.Common.Models
{
    public class UserContext : IUserContext, IAuditRequestContext
    {
        public Guid UserId { get; set; }

        public Guid CustomerId { get; set; }

        public string IpAddress { get; set; }

        public string UserAgent { get; set; }

        public Guid SessionId { get; set; }
    }
}
