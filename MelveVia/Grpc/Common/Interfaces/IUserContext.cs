/*
 * Gives read-only user, customer and session identifiers on top of the audit request context.
 */
using System;

namespace MelveVia.Grpc.Common.Interfaces
{
    public interface IUserContext : IAuditRequestContext
    {
        public Guid UserId { get; }
        public Guid CustomerId { get; }
        public Guid SessionId { get; }
    }
}
