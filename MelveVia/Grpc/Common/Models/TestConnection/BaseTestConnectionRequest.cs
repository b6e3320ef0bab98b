/*
 * Base for test-connection requests, adding a configuration Guid to BaseServiceRequest.
 */
using System;
using MelveVia.Grpc.Common.Models;
using Ensure.That;

namespace MelveVia.Grpc.Common.Models.TestConnection
{
    public class BaseTestConnectionRequest : BaseServiceRequest
    {
        public Guid ConfigurationId { get; set; }
    }
}
