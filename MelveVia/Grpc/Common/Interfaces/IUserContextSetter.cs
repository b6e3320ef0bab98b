/*
 * One call passes the user, customer and configuration identifiers and an application name.
 */
using System;

namespace MelveVia.Grpc.Common.Interfaces
{
    public interface IUserContextSetter
    {
        void SetUserContext(Guid userId, Guid customerId, Guid configurationId, string applicationName);
    }
}
